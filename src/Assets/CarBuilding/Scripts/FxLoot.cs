/*
 * An in-battle pickup that, when collected, grants coins, fuel or water, or raises Claimed for a
 * box. It then shows an earned-amount text and fades out. Non-water loot collects itself 6 s after
 * Awake or when the battle ends. Water is never auto-collected: it fades after BattleParams' water
 * hide time, or fades quickly if the left team wins. Every fade goes through HideItem, whose
 * sequence destroys the object when it finishes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class FxLoot : MonoBehaviour
{
    [SerializeField]
    private Button button;

    [SerializeField]
    private SpriteRenderer icon;

    [SerializeField]
    private Animator animator;

    [SerializeField]
    private Sprite waterLightSprite;

    [SerializeField]
    private Sprite coinsLightSprite;

    [SerializeField]
    private Sprite defaultLightSprite;

    [SerializeField]
    private SpriteRenderer lightRenderer;

    private readonly float timeToAutoPick = 6.0f;
    private readonly float autoDestroyFadeDuration = 3.0f;

    private BattleLoot.InBattleItemType resType;
    private int resCount;
    private float started;
    /// <summary>
    /// The current fade sequence; OnKill clears it, so later kills never touch a finished tween.
    /// </summary>
    private Sequence hideTween;

    public event Action Claimed = () => { };

    private void Awake()
    {
        started = Time.fixedTime;
    }

    private System.Collections.IEnumerator CoAutoDestroyWaiting()
    {
        // The wait is measured in fixed time from Awake, not from Init.
        while (Time.fixedTime  - started < BattleParams.Instance.TimeToAutoHideWater)
        {
            yield return WaitFor.FixedUpdate;
        }

        HideItem(autoDestroyFadeDuration);
    }

    public void Init(BattleLoot.InBattleItemType resType, int resCount)
    {
        // This is subscribed for every type and removed in OnDestroy.
        GameController.Instance.BattleEnded += OnBattleEnded;

        this.resType = resType;
        this.resCount = resCount;

        switch (resType)
        {
            case BattleLoot.InBattleItemType.Coins:
                lightRenderer.sprite = coinsLightSprite;
                break;
            case BattleLoot.InBattleItemType.Water:
                StartCoroutine(CoAutoDestroyWaiting());
                lightRenderer.sprite = waterLightSprite;
                break;
            default:
                lightRenderer.sprite = defaultLightSprite;
                break;
        }

        // The clip name is the lowercased enum name, e.g. Coins gives "start_coins".
        animator.Play("start_" + resType.ToString().ToLowerInvariant());
    }

    public void OnDestroy()
    {
        TweenUtils.KillAndNull(ref hideTween);

        // Unsubscribing is skipped when GameController.Instance is already null.
        if (GameController.Instance != null)
        {
            GameController.Instance.BattleEnded -= OnBattleEnded;
        }
    }

    private void OnBattleEnded()
    {
        // Water is not collected at battle end: it fades in 0.5 s only on a left-team win, and
        // otherwise waits for its own timer.
        if(resType != BattleLoot.InBattleItemType.Water)
            Collect();
        else
        {
            if(GameController.Instance.BattleState == GameController.BattleStateEnum.LeftTeamWon)
                HideItem(0.5f);
        }
    }

    protected virtual void FixedUpdate()
    {
        // After 6 s this fires every step; Collect's guard returns early on the repeats.
        if (resType != BattleLoot.InBattleItemType.Water && (Time.fixedTime - started > timeToAutoPick))
        {
            Collect();
        }
    }

    public void HideItem(float duration)
    {
        // Killing the old fade first lets a later call, e.g. Collect's 0.1 s fade after the water
        // timer's 3 s fade, replace it.
        TweenUtils.KillAndNull(ref hideTween);

        hideTween = DOTween.Sequence();
        hideTween.SetUpdate(UpdateType.Fixed);
        hideTween.Append(icon.DOFade(0.0f, duration));
        // Inserted at 0, the light fades in parallel with the icon rather than after it.
        hideTween.Insert(0.0f, lightRenderer.DOFade(0.0f, duration));

        hideTween.OnComplete(
            () =>
            {
                Destroy(gameObject);
            });

        hideTween.OnKill(
            () =>
            {
                hideTween = null;
            });
    }

    public void Collect()
    {
        // button.enabled works as the collected flag, so rewards are granted at most once.
        if (!button.enabled)
        {
            return;
        }

        button.enabled = false;
       
        switch (resType)
        {
            case BattleLoot.InBattleItemType.Coins:
                MoneyManager.Instance.AddCurrency(InGameCurrencies.Coins, resCount);
                break;
            case BattleLoot.InBattleItemType.Fuel:
                StaminaManager.Instance.Add(resCount);
                break;
            case BattleLoot.InBattleItemType.Water:
                GameController.Instance.LeftTeam.WaterManager.AddResources(new CreatureTemplate.CostInfo(resCount, 0));
                break;
            case BattleLoot.InBattleItemType.XmasBox:
                Claimed();
                break;
        }

        SoundManager.Instance.TryPlayOn<SoundsBattle>(m => m.DoLoot());
        var textSpawned = Instantiate(GameController.Instance.BattleEffects.FxEarnedResourceText);
        // The text is placed 30 units above the icon, at z 10.
        textSpawned.transform.position = new Vector3(icon.transform.position.x, icon.transform.position.y + 30, 10.0f);
        textSpawned.ResourceCount = resCount;
        textSpawned.ResourceType = resType;

        HideItem(0.1f);
    }
}
