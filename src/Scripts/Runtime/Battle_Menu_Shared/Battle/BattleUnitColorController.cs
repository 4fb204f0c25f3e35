/*
 * Builds the sprite's RGB from state held here (background tint, frozen flag) and on the
 * BattleUnit (WasBurned, burning colours, health). Each setter stores its part and calls
 * ApplyColor, which rebuilds the colour from scratch. Alpha is handled apart: SetSpriteColor keeps
 * the sprite's current alpha and only Hide and InstantHide change it, so later tint changes don't
 * undo a fade. Init must run before anything reads Sprite.
 */
using System;
using DG.Tweening;
using UnityEngine;

// The colour of a unit's sprite: its own tint, darkening while it burns, frost while it is frozen, and fading out.
public class BattleUnitColorController : MonoBehaviour
{
    private const float HideDuration = 1f;

    private static readonly Color FrozenColor = new Color(0.55f, 0.8f, 1f, 1f);

    private BattleUnit battleUnit;
    private Color backgroundColor = Colors.DefaultUnitColor;
    private bool isFrozen;
    private Tween hideTween;

    private SpriteRenderer Sprite
    {
        get { return battleUnit.AnimatorSprite; }
    }

    public void Init(BattleUnit battleUnit)
    {
        this.battleUnit = battleUnit;
    }

    private void OnDestroy()
    {
        TweenUtils.KillAndNull(ref hideTween);
    }

    public void SetBackgroundColor(Color color)
    {
        backgroundColor = color;
        ApplyColor();
    }

    public void SetFreezeEffect(bool isActive)
    {
        isFrozen = isActive;
        ApplyColor();
    }

    public void UpdateFireColor()
    {
        battleUnit.WasBurned = true;
        ApplyColor();
    }

    public void SetFireDisintegrationColor()
    {
        battleUnit.WasBurned = true;
        // Sets the darkest burn colour directly and skips the health-based blend in ApplyColor.
        SetSpriteColor(battleUnit.BurningDarkest);
    }

    public void Hide(Action onHidden)
    {
        // Kills any running fade first, so two tweens never drive the alpha at once.
        TweenUtils.KillAndNull(ref hideTween);
        hideTween = DOTween.ToAlpha(() => Sprite.color, c => Sprite.color = c, 0f, HideDuration)
            .OnComplete(() => onHidden());
    }

    public void InstantHide()
    {
        TweenUtils.KillAndNull(ref hideTween);
        if (Sprite != null)
        {
            Sprite.color = Colors.ChangeAlpha(Sprite.color, 0f);
        }
    }

    private void ApplyColor()
    {
        Color color = backgroundColor;
        if (battleUnit.WasBurned)
        {
            CommonUnitBehaviour unit = battleUnit.Behaviour as CommonUnitBehaviour;
            // Burnt is the share of health lost. At 25 % health it is 0.75, so the colour sits
            // three quarters of the way to BurningDarkest and the background tint is replaced.
            // Behaviours that aren't CommonUnitBehaviour count as fully burnt.
            float burnt = unit != null ? 1f - unit.Creature.HealthPoints.CurrentInPercent / 100f : 1f;
            color = Color.Lerp(battleUnit.BurningInitial, battleUnit.BurningDarkest, burnt);
        }

        if (isFrozen)
        {
            // Freezing multiplies each channel, so it tints whatever colour came before, burnt or
            // not.
            color = color * FrozenColor;
        }

        SetSpriteColor(color);
    }

    private void SetSpriteColor(Color color)
    {
        if (Sprite != null)
        {
            Sprite.color = new Color(color.r, color.g, color.b, Sprite.color.a);
        }
    }
}
