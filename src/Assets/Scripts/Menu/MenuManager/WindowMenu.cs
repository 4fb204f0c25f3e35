/*
 * A window menu whose show and hide animations run as one DOTween sequence at a time. Show and
 * Hide each kill the running sequence before starting their own, and the sequence's OnKill clears
 * the field. Hiding only fades the window out. The window is deactivated and the hide reported
 * once that fade completes, and only while the menu is still hiding.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

// A menu in a window with a close button, which fades and scales in when shown and fades out when hidden.
public class WindowMenu : CommonMenu
{
    /// <summary>
    /// Starting scale of the show animation; the OutBack ease carries it past 1 before it settles.
    /// </summary>
    private const float HiddenScale = 0.9f;

    [SerializeField] private Button buttonClose;
    [SerializeField] private CanvasGroup canvasGroup;

    private Sequence sequence;

    protected virtual Button ButtonClose { get { return buttonClose; } }
    protected virtual CanvasGroup CanvasGroup { get { return canvasGroup; } }

    protected override void Awake()
    {
        base.Awake();

        if (ButtonClose != null)
            ButtonClose.onClick.AddListener(OnButtonCloseClicked);
    }

    protected override void OnDestroy()
    {
        TweenUtils.KillAndNull(ref sequence);
        base.OnDestroy();
    }

    protected virtual void OnButtonCloseClicked()
    {
        // Ignored while the menu is locked or not showing, so a click during a hide doesn't raise
        // the close again.
        if (!Locked && IsShowing)
            RaiseMenuClosed();
    }

    public override void Show()
    {
        base.Show();

        TweenUtils.KillAndNull(ref sequence);
        CanvasGroup.alpha = 0f;
        transform.localScale = Vector3.one * HiddenScale;
        sequence = DOTween.Sequence()
            .Append(CanvasGroup.DOFade(1f, ShowTime))
            .Insert(0f, transform.DOScale(1f, ShowTime).SetEase(Ease.OutBack))
            .OnComplete(ShowCompleted)
            .OnKill(() => sequence = null);
        ShowFade();
    }

    public override void Hide()
    {
        base.Hide();

        TweenUtils.KillAndNull(ref sequence);
        sequence = DOTween.Sequence()
            .Append(CanvasGroup.DOFade(0f, ShowTime))
            .OnComplete(OnHideAnimationCompleted)
            .OnKill(() => sequence = null);
        HideFade();
    }

    private void OnHideAnimationCompleted()
    {
        if (!IsHiding)
            return;

        gameObject.SetActive(false);
        RaiseHideFinished();
    }
}
