/*
 * Slides a top stripe and a bottom stripe in from Height units above and below to their zero
 * anchors, and back out. It uses two prebuilt, paused sequences that ignore time scale and are
 * restarted rather than rebuilt. Hiding deactivates the object at the end of its sequence.
 * Enabling and disabling the object set TutorialManager.IsStripesAreShown.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class Stripes : MonoBehaviour
{
    const float Height = 36;
    const float Duration = 0.3f;


    [SerializeField] Image topStripe;
    [SerializeField] Image bottomStripe;

    Sequence sequenceShow, sequenceHide;

    private void Awake()
    {
        // SetAutoKill(false) keeps each sequence alive after it finishes, so Restart and Complete
        // can replay it; OnDestroy kills both sequences.
        sequenceShow = DOTween.Sequence().SetAutoKill(false).Pause().SetUpdate(true)
            .Insert(0f, this.topStripe.rectTransform.DOAnchorPos(Vector2.zero, Duration).ChangeStartValue(new Vector2(0f, Height)))
            .Insert(0f, this.bottomStripe.rectTransform.DOAnchorPos(Vector2.zero, Duration).ChangeStartValue(new Vector2(0f, -Height)));

        sequenceHide = DOTween.Sequence().SetAutoKill(false).Pause().SetUpdate(true)
            .Insert(0f, this.topStripe.rectTransform.DOAnchorPos(new Vector2(0f, Height), Duration).ChangeStartValue(Vector2.zero))
            .Insert(0f, this.bottomStripe.rectTransform.DOAnchorPos(new Vector2(0f, -Height), Duration).ChangeStartValue(Vector2.zero))
            .AppendCallback(() => this.gameObject.SetActive(false));
    }

    private void OnDestroy()
    {
        sequenceShow.Kill();
        sequenceHide.Kill();
    }

    void StopTweens()
    {
        sequenceShow.Pause();
        sequenceHide.Pause();
    }

    /// <summary>
    /// set inactive after animation completed
    /// </summary>
    public void Hide(bool animate = true)
    {
        // Pausing both sequences first keeps a running show from moving the same anchors as the
        // hide.
        this.StopTweens();
        if(animate)
        {
            sequenceHide.Restart();
        }
        else
        {
            sequenceHide.Complete();
        }
    }

    public void Show(bool animate = true)
    {
        // Activated first because an earlier hide may have deactivated the object; this also sets
        // the tutorial flag through OnEnable.
        this.gameObject.SetActive(true);

        this.StopTweens();
        if(animate)
        {
            sequenceShow.Restart();
        }
        else
        {
            sequenceShow.Complete();
        }
    }

    private void OnEnable()
    {
        TutorialManager.IsStripesAreShown = true;
    }

    private void OnDisable()
    {
        TutorialManager.IsStripesAreShown = false;
    }
}
