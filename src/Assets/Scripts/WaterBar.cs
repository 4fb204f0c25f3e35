/*
 * Draws an animated bar for one WaterManager resource. Init subscribes to the resource's change
 * event, and each change resizes the fill, moves the bubbles sprite along with it, flashes a white
 * strip over the changed span and updates the count text. While the resource sits at its maximum,
 * the icon bounces and the background blinks in a loop. Init must be called once before the bar
 * draws anything, because RecheckBar returns early without a resource.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class WaterBar : MonoBehaviour {
    [SerializeField]
    private Image icon;
    [SerializeField]
    private Image borderedBackground;
    [SerializeField]
    private Image background;
    [SerializeField]
    private Image bubbles;
    [SerializeField]
    private Image whitestripSizeable;
    [SerializeField]
    private Image whitestrip;

    [SerializeField]
    private Mask mask;

    [SerializeField]
    private TextV2 resourceCount;

    [SerializeField]
    private Animator bubblesAnimator;

    /// <summary>
    /// Width of the bubbles sprite, measured in Init.
    /// </summary>
    private float bubblesLength;

    /// <summary>
    /// Usable fill width, which is the bordered background sprite's width minus two.
    /// </summary>
    private float backgroundLength;

    /// <summary>
    /// The icon's Y position and the background colour, saved when the full-bar animation starts
    /// and restored when it ends.
    /// </summary>
    private float storagedY;

    private Color storaged;

    private Sequence iconSequence;
    private Sequence fadeSequence;

    private bool isPlayingFilledBarAnimation = false;

    private WaterManager.ResourceInfo resourceInfo;

    protected WaterManager.ResourceInfo ResourceInfo => resourceInfo;

    public virtual void Init(WaterManager.ResourceInfo resourceInfo) {
        // A second Init would subscribe to the change event twice, so it is rejected.
        if (this.resourceInfo != null) {
            throw new System.InvalidOperationException();
        }
        this.resourceInfo = resourceInfo;
        this.resourceInfo.ResourceChanged += OnResourceChanged;

        bubblesLength = bubbles.sprite.bounds.extents.x * 2;
        backgroundLength = borderedBackground.sprite.bounds.extents.x * 2 - 2;
        // The mask is one unit smaller on every side than the bordered background.
        mask.rectTransform.sizeDelta = borderedBackground.rectTransform.sizeDelta - Vector2.one * 2;

        // The Animator state name is built from the resource type, so there must be a bubbles_
        // state for each type.
        bubblesAnimator.Play("bubbles_" + resourceInfo.Type.ToString(), 0, 0.001f);
        RecheckBar(0);
    }

    private void OnEnable() {
        RecheckBar(0);
        if (resourceInfo != null) {
            bubblesAnimator.Play("bubbles_" + resourceInfo.Type.ToString(), 0, 0.001f);
        }
    }

    private void OnDestroy() {
        if (resourceInfo != null) {
            resourceInfo.ResourceChanged -= OnResourceChanged;
        }
    }

    private void OnResourceChanged(int delta) {
        // Changes made while the bar is inactive are skipped; OnEnable redraws from the current
        // value with delta 0, so no strip flashes.
        if (!gameObject.activeInHierarchy) {
            return;
        }

        RecheckBar(delta);
    }

    protected virtual void RecheckBar(int delta) {
        if (resourceInfo == null) {
            return;
        }

        var percent = resourceInfo.Resource / (float)resourceInfo.MaxValue;
        DoStrip(delta, percent);
        DoUpdate(percent);

        // This is an exact comparison, so only a Resource equal to MaxValue counts as full.
        if (percent == 1f && !isPlayingFilledBarAnimation) {
            StartFilledBarAnim();
        } else if (percent < 1f && isPlayingFilledBarAnimation) {
            EndFilledBarAnim();
        }
    }

    private void DoStrip(int delta, float percent) {
        whitestrip.gameObject.SetActive(percent > 0);
        // The strip becomes opaque at once, then fades out over half a second after it has been
        // sized.
        whitestripSizeable.DOFade(1f, 0f);
        var size = whitestripSizeable.rectTransform.sizeDelta;
        // The strip covers the changed amount; e.g. backgroundLength 100, MaxValue 10 and delta +3
        // reaching Resource 6 give width 30 at x = 100 * (0.6 - 0.3) = 30, the span that was just
        // gained. For a negative delta, x is the new fill end.
        size.x = backgroundLength * Mathf.Abs(delta) / resourceInfo.MaxValue;
        whitestripSizeable.rectTransform.sizeDelta = size;

        var position = whitestripSizeable.rectTransform.anchoredPosition;
        position.x = backgroundLength * (percent - ((delta > 0) ? (float)delta / (float)resourceInfo.MaxValue : 0));
        whitestripSizeable.rectTransform.anchoredPosition = position;

        whitestripSizeable.DOFade(0, 0.5f);
    }

    private void DoUpdate(float percent) {
        var size = background.rectTransform.sizeDelta;
        size.x = backgroundLength * percent;
        // Keeps the width above zero when the resource is empty.
        if (size.x < 0.1f) {
            size.x = 0.1f;
        }
        background.rectTransform.sizeDelta = size;

        resourceCount.text = resourceInfo.Resource.ToString();

        bubbles.transform.localPosition = new Vector3(backgroundLength * percent - bubblesLength, 0, 0);
    }

    private void StartFilledBarAnim() {
        storagedY = icon.rectTransform.localPosition.y;
        storaged = background.color;
        iconSequence = DOTween.Sequence();
        fadeSequence = DOTween.Sequence();

        isPlayingFilledBarAnimation = true;

        iconSequence.Append(icon.rectTransform.DOLocalMoveY(storagedY + 5, 0.1f));
        iconSequence.Append(icon.rectTransform.DOLocalMoveY(storagedY - 2, 0.12f));
        iconSequence.Append(icon.rectTransform.DOLocalMoveY(storagedY + 1, 0.1f));
        iconSequence.Append(icon.rectTransform.DOLocalMoveY(storagedY, 0.1f));
        iconSequence.AppendInterval(0.6f);
        // With -1 the loop repeats until EndFilledBarAnim kills it.
        iconSequence.SetLoops(-1);
        iconSequence.Play();

        fadeSequence.Append(background.DOColor(Colors.BlinkingBarColors[resourceInfo.Type], 0.1f));
        fadeSequence.Append(background.DOColor(new Color(storaged.r, storaged.g, storaged.b, 1), 0.82f));
        fadeSequence.AppendInterval(0.1f);
        fadeSequence.SetLoops(-1);
        fadeSequence.Play();
    }

    private void EndFilledBarAnim() {
        isPlayingFilledBarAnimation = false;
        fadeSequence.Kill();
        // Killing a tween leaves its values wherever it stopped, so the colour and the icon Y are
        // restored by hand.
        background.color = storaged;
        iconSequence.Kill();
        icon.rectTransform.localPosition =
            new Vector3(icon.rectTransform.localPosition.x, storagedY, icon.rectTransform.localPosition.z);
    }
}
