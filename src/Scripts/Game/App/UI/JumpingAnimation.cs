/*
 * Loops a jump on this RectTransform while the object is enabled: up by JumpPower in 0.1 s, a
 * bounce back in 0.2 s, then a one-second pause. Disabling kills the loop and restores the height
 * the object had when enabled.
 */
using DG.Tweening;
using UnityEngine;

// Makes its object jump now and then while enabled.
public class JumpingAnimation : MonoBehaviour
{
    private const float JumpPower = 8f;
    private const float Interval = 1f;

    private Sequence sequence;
    private float startY;

    public static Sequence GetOnceSequence(RectTransform mover, float startY, float power)
    {
        return DOTween.Sequence()
            .Append(mover.DOAnchorPosY(startY + power, 0.1f).SetEase(Ease.OutQuad))
            .Append(mover.DOAnchorPosY(startY, 0.2f).SetEase(Ease.OutBounce));
    }

    private void OnEnable()
    {
        var mover = (RectTransform)transform;
        // Remembered so OnDisable can restore the rest height even if the loop is killed mid-jump.
        startY = mover.anchoredPosition.y;
        sequence = GetOnceSequence(mover, startY, JumpPower)
            .AppendInterval(Interval)
            .SetLoops(-1)
            .OnKill(() => sequence = null);
    }

    private void OnDisable()
    {
        TweenUtils.KillAndNull(ref sequence);
        var mover = (RectTransform)transform;
        mover.anchoredPosition = new Vector2(mover.anchoredPosition.x, startY);
    }
}
