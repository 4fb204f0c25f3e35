/*
 * Shows a roulette reward after a spin. Init stores the options, puts the current reward on the
 * panel, optionally plays a money explosion and a bounce scale-up, enables the jumping animation
 * and raises ReadyToClaim. Give grants the reward and animates it flying. Clear resets the panel
 * and stops jumping. Init must run first, because Give and Clear use the stored options.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using SaveGame;

public class RouletteRewardPanel : Roulette.IRewardController
{
    public event Action ReadyToClaim = delegate {};

    private Roulette.RewardOptions options;

    public void Init(Roulette.RewardOptions options, bool animate)
    {
        this.options = options;
        
        options.Panel.Set(options.GetCurrentReward(), false);
        if (animate)
        {
            FlyingMoneyExplosion effect = GameObject.Instantiate(options.AssetScriptable.PrefabFlyingMoneyExplosion, options.MoneyExplosionHolder);
            effect.gameObject.SetActive(true);
            effect.transform.localScale = new Vector3(2f, 2f, 1f);
            options.Panel.transform.localScale = new Vector3(0.2f, 0.2f, 1f);
            // The panel grows from 0.2 to 1.5 over half a second. The branch without animation
            // sets the same final 1.5 scale directly.
            options.Panel.transform.DOScale(new Vector3(1.5f, 1.5f, 1f), 0.5f).SetEase(Ease.OutBounce);
        }
        else
            options.Panel.transform.localScale = new Vector3(1.5f, 1.5f, 1f);
        options.Jumping.enabled = true;
        ReadyToClaim();
    }

    public void Give()
    {
        options.GetCurrentReward().Give(true, true, DropManager.RandomSeed.Roulette);
        options.Panel.AnimateFlyingReward(options.GetCurrentReward());
    }

    public void Clear()
    {
        options.Panel.Set(options.GetCurrentReward(), false);
        options.Jumping.enabled = false;
    }
}
