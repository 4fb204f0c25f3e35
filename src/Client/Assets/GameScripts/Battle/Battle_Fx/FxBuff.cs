/*
 * Shows a buff aura by setting the gradient's colour and the glow's sprite from the buff type,
 * then fading both in over a single DOTween sequence. When autoDestroy is set, the same sequence
 * fades both out after the buff's life time and destroys the object when it completes. Otherwise
 * the aura stays visible until something else removes it.
 */
using DG.Tweening;
using UnityEngine;

public class FxBuff : MonoBehaviour
{
    private const float MaxGradientAlpha = 0.39f;
    private const float LifeTime = 1f;
    private const float GlowFadeOutTime = 1f;
    private const float GradientFadeOutTime = 0.6f;
    private const float FadeInTime = 0.1f;

    [SerializeField]
    private SpriteRenderer glow;
    [SerializeField]
    private SpriteRenderer gradient;
    [SerializeField]
    private Animator animator;
    [SerializeField]
    private SpriteHolder lightsHolder;

    public BuffManager.Type Type { get; private set; }

    /// <summary>
    /// fadeGlow is the target alpha of the glow, while the gradient always rises to
    /// MaxGradientAlpha. Timeline with autoDestroy: fade-in runs from 0 to 0.1s, and both fade-outs
    /// start at 1.1s (LifeTime + FadeInTime). The gradient reaches 0 at 1.7s and the glow at 2.1s,
    /// so OnComplete fires at 2.1s.
    /// </summary>
    public void Init(BuffManager.Type type, bool autoDestroy = true, float fadeGlow = 1f)
    {
        Type = type;
        gradient.color = Colors.BuffColors[Type];
        glow.sprite = BuffManager.GetBuffLight(type, lightsHolder);

        // tweener for appear
        var seq = DOTween.Sequence();
        seq.Insert(0f, DOTween.ToAlpha(() => glow.color, c => glow.color = c, fadeGlow, FadeInTime));
        seq.Insert(0f, DOTween.ToAlpha(() => gradient.color, c => gradient.color = c, MaxGradientAlpha, FadeInTime));

        if (autoDestroy)
        {
            // tweener for disappear
            seq.Insert(LifeTime + FadeInTime, DOTween.ToAlpha(() => glow.color, c => glow.color = c, 0f, GlowFadeOutTime));
            seq.Insert(LifeTime + FadeInTime, DOTween.ToAlpha(() => gradient.color, c => gradient.color = c, 0f, GradientFadeOutTime));

            seq.OnComplete(OnComplete);
        }
    }

    private void OnComplete()
    {
        Destroy(gameObject);
    }
}
