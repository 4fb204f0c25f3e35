/*
 * DOTween helpers that kill tweens and clear the references that hold them.
 */
using DG.Tweening;

public static class TweenUtils
{
    public static void KillAndNull<T>(ref T tween, bool callOnComplete = false) where T : Tween
    {
        if (tween != null)
        {
            // The field is cleared before Kill, so any code that Kill runs, such as OnComplete
            // when callOnComplete is true, already sees null.
            var t = tween;
            tween = null;
            t.Kill(callOnComplete);
        }
    }

    public static void SetToNull<T>(ref T source, ref T reference) where T : Tween
    {
        // reference is cleared only if it holds the same tween as source; source is always
        // cleared.
        if (reference == source)
        {
            reference = null;
        }

        source = null;
    }
}
