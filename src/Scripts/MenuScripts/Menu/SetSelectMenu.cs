/*
 * Shows a horizontally scrolling row of set cards, one for each set id from 1 to
 * SetManager.VisibleSetCount, plus coming-soon cards for configured ids beyond that range. Init
 * scrolls to centre the active or newly available set. On the very first view it instead sweeps
 * from the right end to the left end and marks the menu as viewed. Scrolls run as DOTween
 * sequences that lock the menu and request a high frame rate until the tween is killed. Tapping a
 * card shows a warning, asks SetManager to switch sets, or just closes the menu.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using DG.Tweening;

public class SetSelectMenu_v2 : WindowMenu
{
    [SerializeField]
    private SetSelectCard setSelectCardPrefab;
    [SerializeField]
    private TextV2 textChoose;
    [SerializeField]
    private ScrollRect scroll;
    [SerializeField]
    private HorizontalLayoutGroup cardsGroup;

    protected override void Awake()
    {
        base.Awake();
        FullscreenCloseButtonClicked.AddListener(RaiseMenuClosed);
        for (int cardId = 1; cardId <= SetManager.VisibleSetCount; cardId++)
        {
            var card = Instantiate(setSelectCardPrefab);
            card.transform.SetParent(scroll.content, worldPositionStays: false);
            card.Init(cardId, EnterToSet, SetSelectCard.CardMode.Default);
        }

        foreach (int cardId in WebConfigParams.Instance.ComingSoonSets.IDs)
        {
            // Coming-soon ids at or below the visible count already have a regular card, so they
            // are skipped to avoid a second card for the same id.
            if (cardId <= SetManager.VisibleSetCount)
                continue;

            var card = Instantiate(setSelectCardPrefab);
            card.transform.SetParent(scroll.content, worldPositionStays: false);
            card.Init(cardId, EnterToSet, SetSelectCard.CardMode.ComingSoon);
        }
    }

    public void Init(bool notificationIsActive = false)
    {
        if (SetManager.Instance.IsViewedOnce)
        {
            var openedSetId = notificationIsActive ? SetManager.Instance.NewAwalibleSet() : SetManager.Instance.ActiveSet;
            // Set ids start at 1 and card indices start at 0, so the id is shifted down by one.
            var leftPos = CenterForCardPosition(openedSetId - 1);

            ScrollToPosition(leftPos, 1f);
        }
        else
        {
            Action callbackAfterAnimation = null;
            if (notificationIsActive)
            {
                callbackAfterAnimation = () =>
                {
                    var openedSetId = notificationIsActive ? SetManager.Instance.NewAwalibleSet() : SetManager.Instance.ActiveSet;
                    var leftPosInner = CenterForCardPosition(openedSetId - 1);

                    ScrollToPosition(leftPosInner, 1f);
                };
            }

            // Reads the content x of the left end, then jumps to the right end, so the tween below
            // sweeps from right to left; the right-end value is not needed.
            var leftPos = SetScrollToLeft();
            SetScrollToRight();

            // A 2-second sweep after a half-second pause. When a notification is active, the
            // callback then scrolls on to the newly available set.
            ScrollToPosition(leftPos, 2f, callbackAfterAnimation, delay: 0.5f);

            SetManager.Instance.MarkAsViewedOnce();
        }
    }

    public override void Show()
    {
        base.Show();
        textChoose.text = LocalizationManager.Instance.Get("menu.SetSelect.Choose");
        MenuManager.Instance.ShowBar(MenuManager.Bar.StarBar);
    }

    public override void Hide()
    {
        base.Hide();

        MenuManager.Instance.MoveAllBarsToBack();
    }

    /// <summary>
    /// Returns the content anchored x that puts the card in the middle of the viewport, clamped so
    /// neither end of the content scrolls past the viewport. It also resizes the content to fit all
    /// cards. Example: card 200, spacing 20, 5 cards, index 3: cardPos = 220*3+100 = 760 and total
    /// = 1000+80 = 1080, so distToZero = 540-760 = -220. With a 600-wide viewport the limit is
    /// (1080-600)/2 = 240, so -220 is kept.
    /// </summary>
    private float CenterForCardPosition(int cardIndex)
    {
        var cardWidth = setSelectCardPrefab.GetComponent<LayoutElement>().preferredWidth;
        var childSpacing = cardsGroup.spacing;

        var cardPos = (cardWidth + childSpacing) * cardIndex + cardWidth / 2f;

        var totalContentWidth = cardWidth * scroll.content.childCount + childSpacing * (scroll.content.childCount - 1);
        // Content width is set from the card count here so the clamp below works with the same
        // width as the layout.
        scroll.content.sizeDelta = new Vector2(totalContentWidth, scroll.content.sizeDelta.y);

        var halfContentWidth = totalContentWidth / 2f;
        var halfParentWidth = scroll.viewport.rect.width;

        var distToZero = halfContentWidth - cardPos;
        var halfDistLimit = (totalContentWidth - halfParentWidth) / 2f;
        if (distToZero > halfDistLimit)
            distToZero = halfDistLimit;
        else if (distToZero < -halfDistLimit)
            distToZero = -halfDistLimit;
        return distToZero;
    }

    private void EnterToSet(SetSelectCard card)
    {
        // Checks run in order: coming-soon cards only warn, locked sets report the stars still
        // needed, and otherwise the menu closes. When a different set was picked, it closes after
        // ChangeSet.
        if (card.Mode == SetSelectCard.CardMode.ComingSoon)
        {
            WarningMessageManager.Instance.ShowMessage(LocalizationManager.Instance.Get("menu.SetSelect.ComingSoonWarn"));
            return;
        }

        var setId = card.SetId;

        if (!SetManager.Instance.IsSetUnlocked(setId))
        {
            var starsNeeded = SetManager.Instance.GetStarsNeeded(setId);
            var str = $"{LocalizationManager.Instance.Get("menu.SetSelect.Collect")} {starsNeeded} {LocalizationManager.Instance.Get("menu.SetSelect.Stars")} {LocalizationManager.Instance.Get("menu.SetSelect.ToUnlock")}";
            WarningMessageManager.Instance.ShowMessage(str);
            return;
        }

        var setManager = SetManager.Instance;
        if (setManager.ActiveSet != setId)
            setManager.ChangeSet(setId, RaiseMenuClosed);
        else
            RaiseMenuClosed();
    }

    private float SetScrollToLeft()
    {
        scroll.horizontalNormalizedPosition = 0f;
        return scroll.content.anchoredPosition.x;
    }

    private float SetScrollToRight()
    {
        scroll.horizontalNormalizedPosition = 1f;
        return scroll.content.anchoredPosition.x;
    }

    private void ScrollToPosition(float targetX, float duration = 0.4f, Action callbackAfterAnimation = null, float delay = 0f)
    {
        var canvasRect = (RectTransform)scroll.transform;
        var height = canvasRect.rect.height;
        var targetPos = targetX;

        // A zero duration jumps straight to the target, without locking the menu or changing the
        // frame rate.
        if (duration == 0f)
        {
            scroll.content.SetAnchoredPosX(targetPos);
            return;
        }

        // Lock and the high-FPS push are paired with Unlock in OnComplete and PopFps in OnKill.
        // DOTween calls OnKill both after completion and on an early kill, so the frame-rate
        // request is released either way; Unlock and the callback run only on completion.
        Lock();
        FpsManager.Instance.PushHighFps("setSelectMenu_ScrollToPosition");

        var sequence = DOTween.Sequence();
        if (delay > 0f)
            sequence.AppendInterval(delay);

        sequence.Append(scroll.content.DOAnchorPosX(targetPos, duration).SetEase(Ease.InOutQuart));
        sequence.OnComplete(() =>
        {
            Unlock();
            callbackAfterAnimation?.Invoke();
        });
        sequence.OnKill(() => FpsManager.Instance.PopFps("setSelectMenu_ScrollToPosition"));
    }
}
