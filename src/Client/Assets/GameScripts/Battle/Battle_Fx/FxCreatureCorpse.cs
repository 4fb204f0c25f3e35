/*
 * Shows a dead creature's death sprite for a set time, measured in fixed time. It then raises
 * CorpseLifeTimeEnded so a listener can decide how to remove it. Hide either fades the sprite out
 * over two seconds or destroys it at once. A destroyed flag together with tweenerHide ensures that
 * teardown runs once and that the event is not raised for a corpse already hiding or gone.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class FxCreatureCorpse : MonoBehaviour
{
    private const float HidingLifeTime = 2f;

    [SerializeField]
    private SpriteRenderer spriteRenderer;

    private Tweener tweenerHide;

    private bool destroyed;
    /// <summary>
    /// Initialised to an empty handler, so raising it with no subscribers does not throw.
    /// </summary>
    public event Action<FxCreatureCorpse> CorpseLifeTimeEnded = a => { };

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

    public Color SpriteBlendColor
    {
        get
        {
            return spriteRenderer.material.GetColor(Colors.LerpColor.Id);
        }

        set
        {
            spriteRenderer.material.SetColor(Colors.LerpColor.Id, value);
        }
    }

    /// <summary>
    /// Applies the type's vertical animation offset to the sprite's transform, then starts the
    /// timed life coroutine.
    /// </summary>
    public void Init(CreatureTemplate.CreatureType corpseType, float corpseLifeTime)
    {
        CreatureTemplate.ApplyAnimOffsetY(corpseType, spriteRenderer.transform);
        StartCoroutine(Coroutine(corpseType, corpseLifeTime));
    }

    private IEnumerator Coroutine(CreatureTemplate.CreatureType corpseType, float corpseLifeTime)
    {
        spriteRenderer.sprite = GameController.Instance.AssetBundleLoaderUnitData.LoadBundle(corpseType).SpriteDeath;

        float started = Time.fixedTime;
        while (Time.fixedTime - started < corpseLifeTime)
        {
            yield return WaitFor.FixedUpdate;
        }

        // If Hide(true) or a destroy happened during the wait, the end-of-life notice is skipped.
        if (tweenerHide != null || destroyed)
        {
            yield break;
        }

        CorpseLifeTimeEnded(this);
    }

    public void Hide(bool fade)
    {
        if (destroyed)
        {
            return;
        }
        if (fade)
        {
            // A second fading Hide while the fade runs is ignored, so only one tween and one
            // OnHideFinished exist.
            if (tweenerHide == null)
            {
                tweenerHide = DOTween
                    .ToAlpha(() => spriteRenderer.color, c => spriteRenderer.color = c, 0f, HidingLifeTime)
                    .OnComplete(OnHideFinished);
            }
        }
        else
        {
            DestroyNow();
        }
    }

    private void OnHideFinished()
    {
            // Clearing the field first leaves KillAndNull in DestroyNow nothing to kill, since
            // that tween is the one completing.
            tweenerHide = null;
        DestroyNow();
    }

    private void DestroyNow()
    {
        // Both OnHideFinished and a non-fading Hide lead here, so the flag makes teardown run only
        // once.
        if (destroyed)
        {
            return;
        }
        destroyed = true;


        TweenUtils.KillAndNull(ref tweenerHide, false);
        Destroy(gameObject);
    }
}
