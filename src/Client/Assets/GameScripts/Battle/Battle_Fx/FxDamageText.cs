/*
 * Floating combat text that rises and fades out through a DOTween sequence, then destroys itself.
 * The static GetHideTween overloads build the same rise-and-fade motion for any transform. They
 * are also used on pooled sprites elsewhere.
 */
using DG.Tweening;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.UI;

public class FxDamageText : BaseBattleUI
{
    private const float MoveTime = 1f;
    private const float MoveDist = 25f;

    private const float AlphaStartTime = 0.4f;
    private const float AlphaHideDuration = 0.5f;

    private const Ease EaseMove = Ease.OutCirc;

    [SerializeField]
    private TextV2 text;
    private CanvasGroup canvasGroup;
    private Sequence sequence;

    /// <summary>
    /// DestroyOnHide and the cached CanvasGroup are set here, before Init can use the CanvasGroup.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        DestroyOnHide = true;
        canvasGroup = GetComponent<CanvasGroup>();
    }

    /// <summary>
    /// Rises MoveDist (25) units over 1s with OutCirc easing. The fade starts at 0.4s and lasts
    /// 0.5s, so the alpha reaches 0 at 0.9s, and the sequence completes at 1s when the move ends.
    /// </summary>
    public static Sequence GetHideTween(Transform t, DOGetter<Color> colorGetter, DOSetter<Color> colorSetter)
    {
        var seq = DOTween.Sequence();

        seq.Append(t.DOLocalMoveY(t.localPosition.y + MoveDist, MoveTime).SetEase(EaseMove));
        seq.Insert(AlphaStartTime, DOTween.ToAlpha(colorGetter, colorSetter, 0f, AlphaHideDuration));

        return seq;
    }

    public static Sequence GetHideTween(Transform t, CanvasGroup canvasGroup)
    {
        var seq = DOTween.Sequence();

        seq.Append(t.DOLocalMoveY(t.localPosition.y + MoveDist, MoveTime).SetEase(EaseMove));
        seq.Insert(AlphaStartTime, canvasGroup.DOFade(0f, AlphaHideDuration));

        return seq;
    }

    /// <summary>
    /// Linear rise of 400 units with no fade, used when Init is called with isDebug.
    /// </summary>
    public static Sequence GetHideTweenDebug(Transform t, CanvasGroup canvasGroup)
    {
        var seq = DOTween.Sequence();

        seq.Append(t.DOLocalMoveY(t.localPosition.y + 400f, MoveDist).SetEase(Ease.Linear));

        return seq;
    }

    public void Init(string damageText, bool isDebug = false)
    {
        // Text that is already hiding is not restarted.
        if (IsHiding) return;
        
        text.text = damageText;

        if (isDebug)
        {
            sequence = GetHideTweenDebug(transform, canvasGroup);
        }
        else
        {
            sequence = GetHideTween(transform, canvasGroup);
        }

        sequence.OnComplete(() => { Destroy(gameObject); });
    }

    /// <summary>
    /// For example, 125 is shown as "125" through the string overload, without debug motion.
    /// </summary>
    public void Init(int damageValue)
    {
        Init(damageValue.ToString());
    }

    public void ChangeColor(Color color)
    {
        text.color = color;
    }

    protected override void OnHiding()
    {
        base.OnHiding();
        // Killing the sequence stops its OnComplete from destroying the object, so removal is left
        // to the base hide with DestroyOnHide.
        if (sequence != null)
        {
            sequence.Kill();
            sequence = null;
        }
    }
}
