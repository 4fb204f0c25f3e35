/*
 * Init records the shown position that every sequence returns to; HiddenX is that position shifted
 * out by the button's width. The Create methods each return a new sequence for callers to chain or
 * kill.
 */
using DG.Tweening;
using UnityEngine;

// How a quest button comes onto its panel from the side, leaves it, and shakes when it has something to give.
public class QuestAnimation : MonoBehaviour
{
    private const float MoveTime = 0.3f;

    private bool isLeftPanel;
    private Vector3 initialPosition;

    private float HiddenX
    {
        get
        {
            var width = ((RectTransform)transform).rect.width;
            // E.g. width 200 and shown x 50 give -150 on a left panel and 250 on a right one.
            return isLeftPanel ? initialPosition.x - width : initialPosition.x + width;
        }
    }

    public void Init(bool isLeftPanel)
    {
        this.isLeftPanel = isLeftPanel;
        initialPosition = transform.localPosition;
    }

    /// <summary>
    /// Re-reads only the chosen axes from the current position, e.g. after a layout moved the
    /// button.
    /// </summary>
    public void SetInitialPosition(bool x, bool y)
    {
        var position = transform.localPosition;
        if (x)
            initialPosition.x = position.x;
        if (y)
            initialPosition.y = position.y;
    }

    /// <summary>
    /// Uses HiddenX, so on a right panel it moves right.
    /// </summary>
    public void HideToLeftImmediate()
    {
        transform.localPosition = new Vector3(HiddenX, initialPosition.y, initialPosition.z);
    }

    public Sequence CreateSequenceAppear()
    {
        return DOTween.Sequence()
            .Append(transform.DOLocalMoveX(initialPosition.x, MoveTime).SetEase(Ease.OutBack));
    }

    public Sequence CreateSequenceDisappear()
    {
        return DOTween.Sequence()
            .Append(transform.DOLocalMoveX(HiddenX, MoveTime).SetEase(Ease.InBack));
    }

    public Sequence CreateSequenceShake()
    {
        // One shake lasts 0.3 s then holds 1 s, so the whole sequence takes 1.3 s.
        return DOTween.Sequence()
            .Append(transform.DORotate(new Vector3(0f, 0f, 10f), 0.05f))
            .Append(transform.DORotate(new Vector3(0f, 0f, -10f), 0.1f))
            .Append(transform.DORotate(new Vector3(0f, 0f, 5f), 0.1f))
            .Append(transform.DORotate(Vector3.zero, 0.05f))
            .AppendInterval(1f);
    }
}
