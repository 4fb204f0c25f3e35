/*
 * A reward card: Init registers each serialized element under its Element key in a new
 * RefreshHelper, stores the given refresher and refreshes at once, so the refresher fills the card
 * through UI. Refresh can be called again later to fill the card anew. Hide fades the canvas group
 * out, shrinks the layout's preferred width to zero and then deactivates the card. DoJumpAnimation
 * bounces the mover. Init must run before any other call, since UI is only created there.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class QuestRewardCard : MonoBehaviour
{
    public enum Element
    {
        None,
        titleRewardInstance,
        packImage,
        singleRewardInstance,
        canvas,
        cardLayout,
        hugeBtnBuyGameCurrency,
        hugeBtnBuyRealCurrency,
        textPurchased
    }

    public interface IQuestRewardCardRefresher
    {
        void Refresh(QuestRewardCard card);
    }

    [SerializeField]
    private PrefabInstance titleRewardInstance;

    [SerializeField]
    private Image packImage;

    [SerializeField]
    private PrefabInstance singleRewardInstance;

    [SerializeField]
    private CanvasGroup canvas;

    [SerializeField]
    private LayoutElement cardLayout;

    [SerializeField]
    private ButtonBuyBig hugeButtonBuyBig;

    [SerializeField]
    private ButtonBuyRealCurrency hugeButtonBuyRealCurrency;

    [SerializeField]
    private TextV2 textPurchased;

    [SerializeField]
    private RectTransform mover;

    private Sequence tweenJump;

    public IQuestRewardCardRefresher Refresher { get; private set; }

    public RefreshHelper UI { get; private set; }

    public RectTransform PackImageTransform
    {
        get { return packImage.rectTransform; }
    }

    /// <summary>
    /// Each call builds a fresh helper, and the refresher is invoked at once, so it must already
    /// hold its data when this is called.
    /// </summary>
    public void Init(IQuestRewardCardRefresher refresher)
    {
        UI = new RefreshHelper();
        UI.Push(Element.titleRewardInstance, titleRewardInstance);
        UI.Push(Element.packImage, packImage);
        UI.Push(Element.singleRewardInstance, singleRewardInstance);

        UI.Push(Element.canvas, canvas);
        UI.Push(Element.cardLayout, cardLayout);
        UI.Push(Element.hugeBtnBuyGameCurrency, hugeButtonBuyBig);
        UI.Push(Element.hugeBtnBuyRealCurrency, hugeButtonBuyRealCurrency);
        UI.Push(Element.textPurchased, textPurchased);

        Refresher = refresher;
        Refresh();
    }

    public void Refresh()
    {
        Refresher.Refresh(this);
    }

    public void Hide()
    {
        UI.CanvasGroupAlpha(Element.canvas, 0f);
        var data = UI.GetData(Element.cardLayout);
        var tween = data.Tween;
        TweenUtils.KillAndNull(ref tween, false);
        data.Tween = null;
        var layout = data.Target as LayoutElement;
        // Only the width goes to zero, over 0.2 s; the height stays at its recorded original.
        // OnKill clears the stored tween if the tween is stopped early.
        data.Tween = layout.DOPreferredSize(new Vector2(0, data.OriginalPreferedSize.y), 0.2f)
                            .OnKill(() => data.Tween = null)
                            .OnComplete(() => { gameObject.SetActive(false); });
    }

    public void DoJumpAnimation(bool isBigJump = true)
    {
        TweenUtils.KillAndNull(ref tweenJump, false);
        // A big jump uses power 12 and a small one 6. The mover is reset to the origin first, so a
        // restarted jump does not begin from a mid-air offset.
        var power = isBigJump ? 12 : 6;
        mover.anchoredPosition = new Vector2(0, 0);
        tweenJump = JumpingAnimation.GetOnceSequence(mover, 0f, power).OnKill(() => tweenJump = null);
    }

    private void OnDisable()
    {
        // Stops the jump when the card is disabled, as happens at the end of Hide.
        TweenUtils.KillAndNull(ref tweenJump, false);
    }
}
