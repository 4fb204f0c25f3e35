/*
 * Ground decal that stays visible for a given time, fades its sprite's alpha to zero over a second
 * duration, then destroys itself. It can be set up directly through Init or from an area effect's
 * template options through AoeSubscribe.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class FxDecal : MonoBehaviour, IAoeEffectSubscriber
{
    [SerializeField]
    private SpriteRenderer spriteRenderer;

    private float durationVisible;
    private float durationHiding;

    public Vector3 Scale
    {
        get
        {
            return spriteRenderer.transform.localScale;
        }
        set
        {
            spriteRenderer.transform.localScale = value;
        }
    }

    public SpriteRenderer SpriteRenderer
    {
        get
        {
            return spriteRenderer;
        }
    }

    /// <summary>
    /// offsetZ set to null keeps the sprite's current local z. The default of 0 moves the sprite to
    /// z = 0.
    /// </summary>
    public void Init(Sprite sprite, float durationVisible, float durationHiding, float? offsetZ = 0f)
    {
        spriteRenderer.sprite = sprite;
        this.durationVisible = durationVisible;
        this.durationHiding = durationHiding;

        if (offsetZ.HasValue)
        {
            var pos = spriteRenderer.transform.localPosition;
            pos.z = offsetZ.Value;
            spriteRenderer.transform.localPosition = pos;
        }

        StartCoroutine(CoMain());
    }

    private IEnumerator CoMain()
    {
        // The wait uses scaled Time.time and checks once per frame, so a durationVisible of 0
        // skips straight to the fade.
        float endTime = Time.time + durationVisible;
        while (Time.time < endTime)
        {
            yield return null;
        }

        var tweener = DOTween.ToAlpha(() => spriteRenderer.color, c => spriteRenderer.color = c, 0f, durationHiding);
        yield return tweener.WaitForCompletion();

        Destroy(gameObject);
    }

    /// <summary>
    /// Keeps the sprite already on the renderer and takes both durations from the template. A
    /// missing option counts as zero, so a template without either option fades out at once with a
    /// zero-length fade. A value of 1.5 seconds becomes 1.5f.
    /// </summary>
    public void AoeSubscribe(AoeObject aoe)
    {
        System.TimeSpan visualLifeTime;
        aoe.Template.Options.TryGetOption(Aoe.TemplateOption.VisualLifeTime, out visualLifeTime, System.TimeSpan.Zero);
        System.TimeSpan visualFadeTime;
        aoe.Template.Options.TryGetOption(Aoe.TemplateOption.VisualFadeTime, out visualFadeTime, System.TimeSpan.Zero);
        Init(SpriteRenderer.sprite, (float)visualLifeTime.TotalSeconds, (float)visualFadeTime.TotalSeconds);
    }
}
