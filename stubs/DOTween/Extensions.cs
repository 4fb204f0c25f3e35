// Stand-in for DOTween's extension methods (Demigiant DOTween): tween settings, sequences, tween control, and the DO* shortcuts on engine components.
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        /// <summary>
        /// In this stub a null tween throws a NullReferenceException in the settings methods.
        /// DOTween returns a null tween unchanged.
        /// </summary>
        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween
        {
            if (!t.Locked) t.autoKill = autoKillOnCompletion;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            return t.SetLoops(loops, t.loopType);
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (t.Locked) return t;
            t.loops = loops < -1 ? -1 : loops == 0 ? 1 : loops;
            t.loopType = loopType;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t.active) t.ease = ease;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (!t.Locked) t.delay = delay;
            return t;
        }

        /// <summary>
        /// This overload always passes UpdateType.Normal. DOTween passes its configurable default
        /// update type, so the two differ only when that default has been changed.
        /// </summary>
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            return t.SetUpdate(UpdateType.Normal, isIndependentUpdate);
        }

        public static T SetUpdate<T>(this T t, UpdateType updateType, bool isIndependentUpdate = false) where T : Tween
        {
            if (!t.active) return t;
            t.updateType = updateType;
            t.isIndependentUpdate = isIndependentUpdate;
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t.active) t.onStart = action;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t.active) t.onComplete = action;
            return t;
        }

        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t.active) t.onKill = action;
            return t;
        }

        public static Sequence Append(this Sequence s, Tween t)
        {
            return s.Insert(s.duration, t);
        }

        public static Sequence Join(this Sequence s, Tween t)
        {
            return s.Insert(s.lastInsertTime, t);
        }

        public static Sequence Insert(this Sequence s, float atPosition, Tween t)
        {
            if (!s.Locked) s.DoInsert(atPosition, t);
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            if (s.Locked) return s;
            s.lastInsertTime = s.duration;
            s.duration += interval;
            return s;
        }

        public static Sequence AppendCallback(this Sequence s, TweenCallback callback)
        {
            return s.InsertCallback(s.duration, callback);
        }

        public static Sequence InsertCallback(this Sequence s, float atPosition, TweenCallback callback)
        {
            if (!s.Locked && callback != null) s.DoInsertCallback(atPosition, callback);
            return s;
        }
    }

    // Control of a tween; nested tweens are controlled by their sequence, and killed tweens ignore it.
    public static class TweenExtensions
    {
        static bool Controllable(Tween t)
        {
            return t != null && t.active && t.parent == null;
        }

        public static void Kill(this Tween t, bool complete = false)
        {
            if (!Controllable(t)) return;
            if (complete) t.DoComplete();
            t.Despawn();
        }

        public static void Complete(this Tween t)
        {
            if (Controllable(t)) t.DoComplete();
        }

        public static T Play<T>(this T t) where T : Tween
        {
            if (Controllable(t) && !t.isComplete) t.isPlaying = true;
            return t;
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            if (Controllable(t)) t.isPlaying = false;
            return t;
        }

        public static void Restart(this Tween t, bool includeDelay = true, float changeDelayTo = -1)
        {
            if (!Controllable(t)) return;
            if (changeDelayTo >= 0f) t.delay = changeDelayTo;
            t.Rewind(includeDelay);
            if (t.active) t.isPlaying = true;
        }

        public static void Rewind(this Tween t, bool includeDelay = true)
        {
            if (Controllable(t)) t.Rewind(includeDelay);
        }

        public static bool IsActive(this Tween t)
        {
            return t != null && t.active;
        }

        public static bool IsPlaying(this Tween t)
        {
            return t != null && t.active && t.isPlaying;
        }

        /// <summary>
        /// This returns a CustomYieldInstruction that the caller's coroutine polls each frame.
        /// DOTween's one-argument version returns a YieldInstruction from a coroutine that DOTween
        /// starts itself, and gives null for an inactive tween. Here an inactive tween makes the
        /// wait end at the first poll.
        /// </summary>
        public static CustomYieldInstruction WaitForCompletion(this Tween t)
        {
            return new TweenWait(t, false);
        }

        public static CustomYieldInstruction WaitForKill(this Tween t)
        {
            return new TweenWait(t, true);
        }
    }

    // The DO* shortcuts of DOTween and its UI/sprite modules: tweens of the plain properties, with the component as target.
    public static class ShortcutExtensions
    {
        static T Bind<T>(T t, object target) where T : Tween
        {
            t.target = target;
            return t;
        }

        // Snapping rounds the values set to whole numbers.
        static DOSetter<Vector3> Snap3(DOSetter<Vector3> setter, bool snapping)
        {
            if (!snapping) return setter;
            return v => setter(new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z)));
        }

        static DOSetter<Vector2> Snap2(DOSetter<Vector2> setter, bool snapping)
        {
            if (!snapping) return setter;
            return v => setter(new Vector2(Mathf.Round(v.x), Mathf.Round(v.y)));
        }

        // Tweens one axis of a vector; the other axes are read anew each time.
        static TweenerCore<Vector3, Vector3, VectorOptions> Axis(DOGetter<Vector3> getter, DOSetter<Vector3> setter, int axis, float endValue, float duration, object target)
        {
            var end = Vector3.zero;
            end[axis] = endValue;
            return Bind(DOTween.Make<Vector3, VectorOptions>(getter, setter, end, duration, (a, b, x) =>
            {
                var v = getter();
                v[axis] = a[axis] + (b[axis] - a[axis]) * x;
                return v;
            }), target);
        }

        static TweenerCore<Vector2, Vector2, VectorOptions> Axis(DOGetter<Vector2> getter, DOSetter<Vector2> setter, int axis, float endValue, float duration, object target)
        {
            var end = Vector2.zero;
            end[axis] = endValue;
            return Bind(DOTween.Make<Vector2, VectorOptions>(getter, setter, end, duration, (a, b, x) =>
            {
                var v = getter();
                v[axis] = a[axis] + (b[axis] - a[axis]) * x;
                return v;
            }), target);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Bind(DOTween.To(() => target.position, Snap3(v => target.position = v, snapping), endValue, duration), target);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Axis(() => target.position, Snap3(v => target.position = v, snapping), 0, endValue, duration, target);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Bind(DOTween.To(() => target.localPosition, Snap3(v => target.localPosition = v, snapping), endValue, duration), target);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Axis(() => target.localPosition, Snap3(v => target.localPosition = v, snapping), 0, endValue, duration, target);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Axis(() => target.localPosition, Snap3(v => target.localPosition = v, snapping), 1, endValue, duration, target);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return Bind(DOTween.To(() => target.localScale, v => target.localScale = v, endValue, duration), target);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            var t = new TweenerCore<Quaternion, Vector3, QuaternionOptions>(() => target.rotation, q => target.rotation = q, endValue, duration,
                q => q.eulerAngles, (a, b, x) => Rotation(a, b, x, mode));
            return Bind(t, target);
        }

        static Quaternion Rotation(Vector3 start, Vector3 end, float x, RotateMode mode)
        {
            switch (mode)
            {
                case RotateMode.LocalAxisAdd:
                    return Quaternion.Euler(start) * Quaternion.Euler(end * x);
                case RotateMode.WorldAxisAdd:
                    return Quaternion.Euler(end * x) * Quaternion.Euler(start);
                case RotateMode.FastBeyond360:
                    return Quaternion.Euler(start + (end - start) * x);
                default:
                    var change = end - start;
                    for (var i = 0; i < 3; i++)
                    {
                        var v = change[i] % 360f;
                        change[i] = v > 180f ? v - 360f : v < -180f ? v + 360f : v;
                    }
                    return Quaternion.Euler(start + change * x);
            }
        }

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return Bind(DOTween.To(() => target.anchoredPosition, Snap2(v => target.anchoredPosition = v, snapping), endValue, duration), target);
        }

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return Axis(() => target.anchoredPosition, Snap2(v => target.anchoredPosition = v, snapping), 0, endValue, duration, target);
        }

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return Axis(() => target.anchoredPosition, Snap2(v => target.anchoredPosition = v, snapping), 1, endValue, duration, target);
        }

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return Bind(DOTween.To(() => target.sizeDelta, Snap2(v => target.sizeDelta = v, snapping), endValue, duration), target);
        }

        public static TweenerCore<Color, Color, ColorOptions> DOFade(this Graphic target, float endValue, float duration)
        {
            return Bind(DOTween.ToAlpha(() => target.color, c => target.color = c, endValue, duration), target);
        }

        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Graphic target, Color endValue, float duration)
        {
            return Bind(DOTween.To(() => target.color, c => target.color = c, endValue, duration), target);
        }

        public static TweenerCore<float, float, FloatOptions> DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return Bind(DOTween.To(() => target.alpha, a => target.alpha = a, endValue, duration), target);
        }

        public static TweenerCore<Color, Color, ColorOptions> DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            return Bind(DOTween.ToAlpha(() => target.color, c => target.color = c, endValue, duration), target);
        }

        public static TweenerCore<Color, Color, ColorOptions> DOColor(this SpriteRenderer target, Color endValue, float duration)
        {
            return Bind(DOTween.To(() => target.color, c => target.color = c, endValue, duration), target);
        }

        public static TweenerCore<Color, Color, ColorOptions> DOFade(this Material target, float endValue, string property, float duration)
        {
            return Bind(DOTween.ToAlpha(() => target.GetColor(property), c => target.SetColor(property, c), endValue, duration), target);
        }

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOPreferredSize(this LayoutElement target, Vector2 endValue, float duration, bool snapping = false)
        {
            return Bind(DOTween.To(() => new Vector2(target.preferredWidth, target.preferredHeight), Snap2(v =>
            {
                target.preferredWidth = v.x;
                target.preferredHeight = v.y;
            }, snapping), endValue, duration), target);
        }

        public static Tweener DOVerticalNormalizedPos(this ScrollRect target, float endValue, float duration, bool snapping = false)
        {
            return Bind(DOTween.To(() => target.verticalNormalizedPosition, v => target.verticalNormalizedPosition = snapping ? Mathf.Round(v) : v, endValue, duration), target);
        }
    }
}
