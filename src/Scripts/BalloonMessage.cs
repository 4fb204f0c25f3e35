/*
 * Shows a text balloon that fades in on Init and closes on its button, on a scroll of the nearest
 * ancestor ScrollRect, on disable or after a delay. Every path ends in Close, which unsubscribes
 * from the scroll, raises Closed at most once, fades out and destroys the game object. For top and
 * bottom corners, Init can shift the balloon sideways to keep it inside the HUD canvas, moving the
 * corner the opposite way.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class BalloonMessage : MonoBehaviour
{
    [SerializeField]
    private Corners corners;
    [SerializeField]
    private RectTransform mainTransform;
    [SerializeField]
    private TextV2 message;
    [SerializeField]
    private CanvasGroup canvasGroup;
    [SerializeField]
    private VerticalLayoutGroup mainLayourGroup;
    [SerializeField]
    private Button buttonClose;
    [SerializeField]
    private HorizontalLayoutGroup groupBalloon;
    
    /// <summary>
    /// Set by the first Close, so later calls, such as OnDisable during destruction, neither raise
    /// Closed again nor start another fade.
    /// </summary>
    private bool isClosing;
    private ScrollRect scrollRect;
    private Vector2 prevScrollPos;
    /// <summary>
    /// Guards against a double subscription; RemoveScrollListener does not clear it, so an instance
    /// subscribes at most once.
    /// </summary>
    private bool addedScrollListener;

    public event Action Closed = () => { };

    public Vector2 AnchoredPosition
    {
        get { return mainTransform.anchoredPosition; }
        set { mainTransform.anchoredPosition = value; }
    }

    private void Awake()
    {
        buttonClose.onClick.AddListener(OnButtonCloseClicked);
    }

    private void OnEnable()
    {
        // Does nothing until Init has set scrollRect; if the balloon is already enabled at that
        // point, Init subscribes itself.
        AddScrollListener();
    }

    private void OnDisable()
    {
        Close();
    }

    private void OnButtonCloseClicked()
    {
        Close();
    }

    public void Init(Corners.CornerType cornerType, string text, bool closeOnClick, bool changeAnchor, bool closeOnScroll, bool fitToScreen)
    {
        corners.Init(cornerType, mainLayourGroup, changeAnchor, true);
        // Input blocking follows closeOnClick, so a balloon without a close button lets touches
        // pass through.
        canvasGroup.interactable = closeOnClick;
        canvasGroup.blocksRaycasts = closeOnClick;
        buttonClose.gameObject.SetActive(closeOnClick);
        canvasGroup.alpha = 0;
        message.text = text;
        canvasGroup.DOFade(1, 0.1f);

        if (closeOnScroll)
        {
            var scroll = FindScroll();
            if (scroll != null)
            {
                scrollRect = scroll;
                if (enabled)
                {
                    AddScrollListener();
                }
            }
        }

        if (fitToScreen)
        {
            if (cornerType == Corners.CornerType.Bottom || cornerType == Corners.CornerType.Top)
            {
                var balloonTransform = (RectTransform) transform;
                var balloonCenterX = balloonTransform.GetWorldCenter().x;
                var balloonWidth = balloonTransform.rect.width;
                var maxTextWidth = balloonWidth - groupBalloon.padding.left - groupBalloon.padding.right;
                var desiredTextWidth = message.preferredWidth;
                if (desiredTextWidth > maxTextWidth)
                {
                    desiredTextWidth = maxTextWidth;
                }
                var desiredWidth = desiredTextWidth + (groupBalloon.padding.left + groupBalloon.padding.right);
                // Half the clamped width, truncated to a whole number; e.g. a 300-wide balloon
                // with 20 + 20 padding limits text to 260, preferred 280 is clamped to 260, giving
                // 300 / 2 = 150.
                float extent = (int)desiredWidth / 2;

                var hudCorners = new Vector3[4];
                var hudTransform = (RectTransform) Game.Instance.SceneController.CanvasHUD.transform;
                hudTransform.GetWorldCorners(hudCorners);

                var rightOfHUD = false;
                var delta = 0f;

                var rightEdge = balloonCenterX + extent;
                // HUD world corners are bottom-left, top-left, top-right and bottom-right, so 0
                // and 2 are the outer x bounds, each inset by 4 units.
                var rightHUDEdge = hudCorners[2].x - 4;
                delta = rightEdge - rightHUDEdge;
                // The right edge is checked first, and the left edge only when the right one fits;
                // rightOfHUD is set for an overflow on either side. Example: center 1000, extent
                // 150 and HUD right 1100 give 1150 against 1096, so delta is 54.
                if (delta > 0)
                {
                    rightOfHUD = true;
                }
                else
                {
                    var leftEdge = balloonCenterX - extent;
                    var leftHUDEdge = hudCorners[0].x + 4;
                    delta = leftEdge - leftHUDEdge;
                    if (delta < 0)
                    {
                        rightOfHUD = true;
                    }
                }

                if (rightOfHUD)
                {
                    // The balloon moves by -delta and its active corner by +delta.
                    balloonTransform.SetAnchoredPosX(balloonTransform.anchoredPosition.x - delta);
                    corners.ActiveCorner.SetAnchoredPosX(corners.ActiveCorner.anchoredPosition.x + delta);
                }
            }
        }
    }

    private void AddScrollListener()
    {
        if (!addedScrollListener)
        {
            if (scrollRect != null)
            {
                addedScrollListener = true;
                scrollRect.onValueChanged.AddListener(OnScrollValueChanged);
            }
        }
    }

    private void RemoveScrollListener()
    {
        if (addedScrollListener)
        {
            if (scrollRect != null)
            {
                scrollRect.onValueChanged.RemoveListener(OnScrollValueChanged);
                scrollRect = null;
            }
        }
    }

    public void SetMaxWidth(int maxWidth)
    {
        var sizeDelta = mainTransform.sizeDelta;
        sizeDelta.x = maxWidth;
        mainTransform.sizeDelta = sizeDelta;
    }

    public void OverrideChildAlignment(TextAnchor alignment)
    {
        mainLayourGroup.childAlignment = alignment;
    }

    public void SetTextAlignment(TextAnchor alignment)
    {
        message.alignment = alignment;
    }

    public void Close(float delay)
    {
        this.CallAfter(delay, Close);
    }

    public void Close()
    {
        RemoveScrollListener();

        // Stops when the canvas group is missing or already destroyed.
        if (canvasGroup == null)
        {
            return;
        }
        if (isClosing)
        {
            return;
        }

        isClosing = true;
        Closed();
        
        canvasGroup.DOFade(0, 0.1f).OnComplete(() => {Destroy(gameObject);});
    }

    private ScrollRect FindScroll()
    {
        for (var parent = transform.parent; parent != null; parent = parent.parent)
        {
            var scroll = parent.GetComponent<ScrollRect>();
            if (scroll != null)
            {
                // Stopping inertia keeps leftover motion from closing the balloon right after it
                // opens; the recorded position serves as the baseline for OnScrollValueChanged.
                scroll.StopMovement();
                prevScrollPos = scroll.normalizedPosition;
                return scroll;
            }
        }

        return null;
    }

    private void OnScrollValueChanged(Vector2 arg0)
    {
        // A squared distance below 0.0001 means a move under 0.01 in normalized units, which does
        // not count as scrolling.
        if (Vector2.SqrMagnitude(scrollRect.normalizedPosition - prevScrollPos) < 0.0001f)
        {
            return;
        }

        prevScrollPos = scrollRect.normalizedPosition;
        Close();
    }
}
