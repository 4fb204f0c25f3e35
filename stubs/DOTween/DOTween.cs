// Stand-in for DOTween (Demigiant): the DOTween entry points, its enums and delegates, the eases, and the hidden component that runs the tweens.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease
    {
        Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo,
        InCirc, OutCirc, InOutCirc, InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack,
        InBounce, OutBounce, InOutBounce, Flash, InFlash, OutFlash, InOutFlash, INTERNAL_Zero, INTERNAL_Custom
    }

    public enum LoopType
    {
        Restart,
        Yoyo,
        Incremental
    }

    public enum UpdateType
    {
        Normal,
        Late,
        Fixed,
        Manual
    }

    public enum RotateMode
    {
        Fast,
        FastBeyond360,
        WorldAxisAdd,
        LocalAxisAdd
    }

    public delegate void TweenCallback();

    public static class DOTween
    {
        // Tweeners ease with OutQuad unless told otherwise, as DOTween's default settings say.
        internal const Ease DefaultEase = Ease.OutQuad;
        static readonly List<Tween> tweens = new List<Tween>();
        static DOTweenComponent component;

        // Every new tween is registered here; the hidden component is made when missing (Engine.Start destroys it between runs).
        internal static void Register(Tween t)
        {
            if (component == null)
            {
                tweens.Clear();
                var go = new GameObject("[DOTween]");
                go.hideFlags = HideFlags.HideAndDontSave;
                UnityEngine.Object.DontDestroyOnLoad(go);
                component = go.AddComponent<DOTweenComponent>();
            }
            tweens.Add(t);
        }

        internal static void Clear(DOTweenComponent owner)
        {
            if (owner == component) tweens.Clear();
        }

        // Advances the playing, unnested tweens of one update type.
        internal static void Update(UpdateType type)
        {
            foreach (var t in tweens.ToArray())
            {
                if (!t.active || t.parent != null || !t.isPlaying || t.updateType != type) continue;
                var dt = type != UpdateType.Fixed && t.isIndependentUpdate ? Time.unscaledDeltaTime : Time.deltaTime;
                dt *= t.timeScale;
                if (t.elapsedDelay < t.delay)
                {
                    t.elapsedDelay += dt;
                    if (t.elapsedDelay < t.delay) continue;
                    dt = t.elapsedDelay - t.delay;
                    t.elapsedDelay = t.delay;
                }
                if (t.GotoFull(t.elapsed + dt, true)) t.Despawn();
            }
            tweens.RemoveAll(t => !t.active || t.parent != null);
        }

        public static Sequence Sequence()
        {
            return new Sequence();
        }

        public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return Make<float, FloatOptions>(getter, setter, endValue, duration, (a, b, x) => a + (b - a) * x);
        }

        public static TweenerCore<double, double, NoOptions> To(DOGetter<double> getter, DOSetter<double> setter, double endValue, float duration)
        {
            return Make<double, NoOptions>(getter, setter, endValue, duration, (a, b, x) => a + (b - a) * x);
        }

        public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
        {
            return Make<int, NoOptions>(getter, setter, endValue, duration, (a, b, x) => (int)Math.Round(a + (b - a) * (double)x));
        }

        public static TweenerCore<uint, uint, UintOptions> To(DOGetter<uint> getter, DOSetter<uint> setter, uint endValue, float duration)
        {
            return Make<uint, UintOptions>(getter, setter, endValue, duration, (a, b, x) => (uint)Math.Round(a + ((double)b - a) * x));
        }

        public static Tweener To(DOGetter<long> getter, DOSetter<long> setter, long endValue, float duration)
        {
            return Make<long, NoOptions>(getter, setter, endValue, duration, (a, b, x) => (long)Math.Round(a + (b - a) * (double)x));
        }

        public static Tweener To(DOGetter<ulong> getter, DOSetter<ulong> setter, ulong endValue, float duration)
        {
            return Make<ulong, NoOptions>(getter, setter, endValue, duration, (a, b, x) => (ulong)Math.Round(a + ((double)b - a) * x));
        }

        public static TweenerCore<Vector2, Vector2, VectorOptions> To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
        {
            return Make<Vector2, VectorOptions>(getter, setter, endValue, duration, (a, b, x) => a + (b - a) * x);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return Make<Vector3, VectorOptions>(getter, setter, endValue, duration, Vector3.LerpUnclamped);
        }

        public static TweenerCore<Vector4, Vector4, VectorOptions> To(DOGetter<Vector4> getter, DOSetter<Vector4> setter, Vector4 endValue, float duration)
        {
            return Make<Vector4, VectorOptions>(getter, setter, endValue, duration, (a, b, x) => a + (b - a) * x);
        }

        public static TweenerCore<Color, Color, ColorOptions> To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            return Make<Color, ColorOptions>(getter, setter, endValue, duration, Color.LerpUnclamped);
        }

        // Tweens only the alpha of a colour; the other channels are read anew each time.
        public static TweenerCore<Color, Color, ColorOptions> ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
        {
            return Make<Color, ColorOptions>(getter, setter, new Color(0f, 0f, 0f, endValue), duration, (a, b, x) =>
            {
                var c = getter();
                c.a = a.a + (b.a - a.a) * x;
                return c;
            });
        }

        // Shakes a value around its start along random directions in the XY plane, weaker towards the end when fadeOut, and back to the start.
        public static Tweener Shake(DOGetter<Vector3> getter, DOSetter<Vector3> setter, float duration, Vector3 strength, int vibrato = 10, float randomness = 90, bool fadeOut = true)
        {
            var count = Math.Max(2, (int)(vibrato * duration));
            var points = new Vector3[count];
            var angle = UnityEngine.Random.Range(0f, 360f);
            for (var i = 0; i < count - 1; i++)
            {
                if (i > 0) angle = angle - 180f + UnityEngine.Random.Range(-randomness, randomness);
                var power = fadeOut ? 1f - (float)i / count : 1f;
                var rad = angle * Mathf.Deg2Rad;
                points[i] = new Vector3(Mathf.Cos(rad) * strength.x, Mathf.Sin(rad) * strength.y, 0f) * power;
            }
            var t = new TweenerCore<Vector3, Vector3[], Vector3ArrayOptions>(getter, setter, points, duration, v => new[] { v }, (start, path, x) =>
            {
                var s = Mathf.Clamp(x, 0f, 1f) * path.Length;
                var i = Math.Min((int)s, path.Length - 1);
                var from = i == 0 ? Vector3.zero : path[i - 1];
                return start[0] + Vector3.LerpUnclamped(from, path[i], s - i);
            });
            t.ease = Ease.Linear;
            return t;
        }

        internal static TweenerCore<T, T, TOptions> Make<T, TOptions>(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
            where TOptions : struct
        {
            return new TweenerCore<T, T, TOptions>(getter, setter, endValue, duration, v => v, lerp);
        }
    }

    // Robert Penner's easing equations as DOTween has them, on a time x from 0 to 1.
    internal static class EaseManager
    {
        /// <summary>
        /// Overshoot and period are fixed here, whereas DOTween lets each tween set them through
        /// SetEase.
        /// </summary>
        const float Overshoot = 1.70158f;
        const float Period = 0.3f;

        internal static float Evaluate(Ease ease, float x)
        {
            const float halfPi = Mathf.PI / 2f;
            const float twoPi = Mathf.PI * 2f;
            float y;
            switch (ease)
            {
                case Ease.Linear: return x;
                case Ease.InSine: return 1f - Mathf.Cos(x * halfPi);
                case Ease.OutSine: return Mathf.Sin(x * halfPi);
                case Ease.InOutSine: return -0.5f * (Mathf.Cos(Mathf.PI * x) - 1f);
                case Ease.InQuad: return x * x;
                case Ease.InOutQuad: return x < 0.5f ? 2f * x * x : 1f - 2f * (1f - x) * (1f - x);
                case Ease.InCubic: return x * x * x;
                case Ease.OutCubic: y = x - 1f; return y * y * y + 1f;
                case Ease.InOutCubic: return x < 0.5f ? 4f * x * x * x : 1f - 4f * (1f - x) * (1f - x) * (1f - x);
                case Ease.InQuart: return x * x * x * x;
                case Ease.OutQuart: y = x - 1f; return 1f - y * y * y * y;
                case Ease.InOutQuart: y = 1f - x; return x < 0.5f ? 8f * x * x * x * x : 1f - 8f * y * y * y * y;
                case Ease.InQuint: return x * x * x * x * x;
                case Ease.OutQuint: y = x - 1f; return y * y * y * y * y + 1f;
                case Ease.InOutQuint: y = 1f - x; return x < 0.5f ? 16f * x * x * x * x * x : 1f - 16f * y * y * y * y * y;
                case Ease.InExpo: return x <= 0f ? 0f : Mathf.Pow(2f, 10f * (x - 1f));
                case Ease.OutExpo: return x >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * x);
                case Ease.InOutExpo:
                    if (x <= 0f || x >= 1f) return x <= 0f ? 0f : 1f;
                    return x < 0.5f ? 0.5f * Mathf.Pow(2f, 20f * x - 10f) : 1f - 0.5f * Mathf.Pow(2f, -20f * x + 10f);
                case Ease.InCirc: return 1f - Mathf.Sqrt(1f - x * x);
                case Ease.OutCirc: y = x - 1f; return Mathf.Sqrt(1f - y * y);
                case Ease.InOutCirc:
                    return x < 0.5f ? 0.5f * (1f - Mathf.Sqrt(1f - 4f * x * x)) : 0.5f * (Mathf.Sqrt(1f - (2f * x - 2f) * (2f * x - 2f)) + 1f);
                case Ease.InElastic:
                    if (x <= 0f || x >= 1f) return x <= 0f ? 0f : 1f;
                    return -Overshoot * Mathf.Pow(2f, 10f * (x - 1f)) * Mathf.Sin((x - 1f - ElasticShift(Period)) * twoPi / Period);
                case Ease.OutElastic:
                    if (x <= 0f || x >= 1f) return x <= 0f ? 0f : 1f;
                    return Overshoot * Mathf.Pow(2f, -10f * x) * Mathf.Sin((x - ElasticShift(Period)) * twoPi / Period) + 1f;
                case Ease.InOutElastic:
                    return x < 0.5f ? 0.5f * Evaluate(Ease.InElastic, 2f * x) : 0.5f + 0.5f * Evaluate(Ease.OutElastic, 2f * x - 1f);
                case Ease.InBack: return x * x * ((Overshoot + 1f) * x - Overshoot);
                case Ease.OutBack: y = x - 1f; return y * y * ((Overshoot + 1f) * y + Overshoot) + 1f;
                case Ease.InOutBack:
                    return x < 0.5f ? 0.5f * Evaluate(Ease.InBack, 2f * x) : 0.5f + 0.5f * Evaluate(Ease.OutBack, 2f * x - 1f);
                case Ease.InBounce: return 1f - Bounce(1f - x);
                case Ease.OutBounce: return Bounce(x);
                case Ease.InOutBounce: return x < 0.5f ? 0.5f * (1f - Bounce(1f - 2f * x)) : 0.5f + 0.5f * Bounce(2f * x - 1f);
                case Ease.INTERNAL_Zero: return 1f;
                // Flash eases are linear here, whereas DOTween makes them flash back and forth
                // between start and end.
                case Ease.Flash:
                case Ease.InFlash:
                case Ease.OutFlash:
                case Ease.InOutFlash:
                    return x;
                default:
                    // OutQuad, and Unset which DOTween treats as its default ease.
                    return -x * (x - 2f);
            }
        }

        static float ElasticShift(float period)
        {
            return period / (Mathf.PI * 2f) * (float)Math.Asin(1f / Overshoot);
        }

        static float Bounce(float x)
        {
            if (x < 1f / 2.75f) return 7.5625f * x * x;
            if (x < 2f / 2.75f) return 7.5625f * (x -= 1.5f / 2.75f) * x + 0.75f;
            if (x < 2.5f / 2.75f) return 7.5625f * (x -= 2.25f / 2.75f) * x + 0.9375f;
            return 7.5625f * (x -= 2.625f / 2.75f) * x + 0.984375f;
        }
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);

    // The hidden object's behaviour that advances the tweens each frame, as DOTween's own component does.
    internal sealed class DOTweenComponent : MonoBehaviour
    {
        void Update()
        {
            DOTween.Update(UpdateType.Normal);
        }

        void LateUpdate()
        {
            DOTween.Update(UpdateType.Late);
        }

        void FixedUpdate()
        {
            DOTween.Update(UpdateType.Fixed);
        }

        void OnDestroy()
        {
            DOTween.Clear(this);
        }
    }
}

namespace DG.Tweening.Plugins.Options
{
    public struct NoOptions
    {
    }

    public struct FloatOptions
    {
    }

    public struct UintOptions
    {
    }

    public struct VectorOptions
    {
    }

    public struct ColorOptions
    {
    }

    public struct QuaternionOptions
    {
    }

    public struct Vector3ArrayOptions
    {
    }
}
