// Stand-in for DOTween (Demigiant): tweens of values over time, stepped on the engine stand-in's player loop with Time.deltaTime.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);

    /// <summary>A tween from the getter's value (read when the tween starts) to an end value, written through the setter.</summary>
    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct, IPlugOptions
    {
        private readonly DOGetter<T1> getter;
        private readonly DOSetter<T1> setter;
        private readonly Func<T1, T2, float, T1> interpolate;
        private T1 startValue;

        public T2 endValue;
        public TPlugOptions plugOptions;

        internal TweenerCore(DOGetter<T1> getter, DOSetter<T1> setter, T2 endValue, float duration, Func<T1, T2, float, T1> interpolate)
        {
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration;
            this.interpolate = interpolate;
        }

        internal override void Startup() => startValue = getter();

        internal override void Apply(float easedPosition) => setter(interpolate(startValue, endValue, easedPosition));
    }
}

namespace DG.Tweening.Plugins.Options
{
    public interface IPlugOptions { }

    public struct FloatOptions : IPlugOptions
    {
        public bool snapping;
    }

    public struct VectorOptions : IPlugOptions
    {
        public bool snapping;
    }
}

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease
    {
        Unset, Linear,
        InSine, OutSine, InOutSine,
        InQuad, OutQuad, InOutQuad,
        InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart,
        InQuint, OutQuint, InOutQuint,
        InExpo, OutExpo, InOutExpo,
        InCirc, OutCirc, InOutCirc,
        InElastic, OutElastic, InOutElastic,
        InBack, OutBack, InOutBack,
        InBounce, OutBounce, InOutBounce,
        INTERNAL_Zero, INTERNAL_Custom
    }

    /// <summary>
    /// A running tween. It starts on the first frame after it is made (after its delay), reading its start value then;
    /// each frame it moves on by Time.deltaTime; at the end it calls OnComplete and, unless told otherwise, is killed.
    /// A tween whose target (an engine object) has been destroyed is killed quietly.
    /// </summary>
    public abstract class Tween
    {
        internal object target;
        internal float duration;
        internal float delay;
        internal float position;
        internal bool active = true;
        internal bool playing = true;
        internal bool started;
        internal bool complete;
        internal bool backwards;
        internal bool autoKill = true;
        internal Ease easeType = Ease.OutQuad;
        internal AnimationCurve customEase;
        internal TweenCallback onStart, onUpdate, onComplete, onKill;

        protected Tween() { DOTween.Add(this); }

        internal abstract void Startup();

        internal abstract void Apply(float easedPosition);

        private float Eased() => Easing.Evaluate(easeType, customEase, duration <= 0f ? 1f : position / duration);

        internal void Update(float deltaTime)
        {
            if (!active || !playing) return;
            if (target is UnityEngine.Object o && o == null)
            {
                Kill(false, false);
                return;
            }
            if (!backwards)
            {
                if (delay > 0f)
                {
                    delay -= deltaTime;
                    if (delay > 0f) return;
                    deltaTime = -delay;
                    delay = 0f;
                }
                if (!started)
                {
                    started = true;
                    Startup();
                    onStart?.Invoke();
                }
                position = Mathf.Min(duration, position + deltaTime);
                Apply(Eased());
                onUpdate?.Invoke();
                if (position + 1e-5f >= duration)
                {
                    complete = true;
                    playing = false;
                    onComplete?.Invoke();
                    if (autoKill) Kill(false, true);
                }
            }
            else
            {
                if (!started) { playing = false; return; }
                position = Mathf.Max(0f, position - deltaTime);
                complete = false;
                Apply(Eased());
                onUpdate?.Invoke();
                if (position <= 1e-5f) playing = false;
            }
        }

        internal void Kill(bool toEnd, bool callKill)
        {
            if (!active) return;
            if (toEnd && !complete)
            {
                if (!started)
                {
                    started = true;
                    Startup();
                }
                position = duration;
                Apply(1f);
                complete = true;
                onComplete?.Invoke();
            }
            active = false;
            playing = false;
            DOTween.Remove(this);
            if (callKill) onKill?.Invoke();
        }

        internal void Play(bool forward)
        {
            if (!active) return;
            backwards = !forward;
            if (forward && complete) return;
            playing = true;
        }
    }

    public abstract class Tweener : Tween { }

    public static class DOTween
    {
        private static readonly List<Tween> tweens = new List<Tween>();
        private static bool hooked;

        static DOTween()
        {
            EngineHost.OnReset += () =>
            {
                foreach (var t in tweens) { t.active = false; t.playing = false; }
                tweens.Clear();
                hooked = false;
            };
        }

        internal static void Add(Tween tween)
        {
            tweens.Add(tween);
            if (hooked) return;
            hooked = true;
            EngineHost.OnFrame += Tick;
        }

        internal static void Remove(Tween tween) => tweens.Remove(tween);

        internal static IEnumerable<Tween> Active => tweens.ToArray();

        private static void Tick()
        {
            foreach (var tween in tweens.ToArray())
            {
                try { tween.Update(Time.deltaTime); }
                catch (Exception e)
                {
                    // As DOTween's safe mode: a tween whose getter, setter or callback fails is killed, with a warning.
                    Debug.LogWarning("DOTween: a tween was killed because it threw: " + e);
                    tween.Kill(false, false);
                    if (EngineHost.ThrowExceptions) throw;
                }
            }
        }

        public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
            => new TweenerCore<float, float, FloatOptions>(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t);

        public static TweenerCore<Vector2, Vector2, VectorOptions> To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
            => new TweenerCore<Vector2, Vector2, VectorOptions>(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t);

        public static TweenerCore<Vector3, Vector3, VectorOptions> To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
            => new TweenerCore<Vector3, Vector3, VectorOptions>(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t);
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t == null) return null;
            t.easeType = ease;
            t.customEase = null;
            return t;
        }

        /// <summary>Eases along the curve (its value at 0..1).</summary>
        public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tween
        {
            if (t == null) return null;
            t.easeType = Ease.INTERNAL_Custom;
            t.customEase = animCurve;
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null) t.onStart = action;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null) t.onUpdate = action;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null) t.onComplete = action;
            return t;
        }

        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null) t.onKill = action;
            return t;
        }

        internal static T SetTarget<T>(this T t, object target) where T : Tween
        {
            t.target = target;
            return t;
        }
    }

    public static class TweenExtensions
    {
        /// <summary>Stops the tween (sending it to its end first when complete is true) and calls its OnKill.</summary>
        public static void Kill(this Tween t, bool complete = false) => t?.Kill(complete, true);

        public static bool IsActive(this Tween t) => t != null && t.active;

        public static bool IsPlaying(this Tween t) => t != null && t.active && t.playing;
    }

    public static class ShortcutExtensions
    {
        public static TweenerCore<float, float, FloatOptions> DOFade(this CanvasGroup target, float endValue, float duration)
            => DOTween.To(() => target.alpha, x => target.alpha = x, endValue, duration).SetTarget(target);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration)
            => DOTween.To(() => target.localScale, x => target.localScale = x, new Vector3(endValue, endValue, endValue), duration).SetTarget(target);

        /// <summary>Moves only the local Y; X and Z stay as they are at each step.</summary>
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
            => DOTween.To(() => target.localPosition, x => target.localPosition = new Vector3(target.localPosition.x, x.y, target.localPosition.z),
                new Vector3(0f, endValue, 0f), duration).SetTarget(target);

        /// <summary>Moves only the anchored X; Y stays as it is at each step.</summary>
        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false)
            => DOTween.To(() => target.anchoredPosition, x => target.anchoredPosition = new Vector2(x.x, target.anchoredPosition.y),
                new Vector2(endValue, 0f), duration).SetTarget(target);

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
            => DOTween.To(() => target.sizeDelta, x => target.sizeDelta = x, endValue, duration).SetTarget(target);

        /// <summary>Kills every tween started on this target; returns how many.</summary>
        public static int DOKill(this Component target, bool complete = false)
        {
            int count = 0;
            foreach (var t in DOTween.Active)
                if (ReferenceEquals(t.target, target))
                {
                    t.Kill(complete, true);
                    count++;
                }
            return count;
        }
    }

    /// <summary>The easing curves (Robert Penner's equations), from 0..1 to 0..1.</summary>
    internal static class Easing
    {
        private const float C1 = 1.70158f;
        private const float C2 = C1 * 1.525f;
        private const float C3 = C1 + 1f;
        private const float C4 = 2f * Mathf.PI / 3f;
        private const float C5 = 2f * Mathf.PI / 4.5f;

        internal static float Evaluate(Ease ease, AnimationCurve curve, float t)
        {
            t = Mathf.Clamp01(t);
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - Mathf.Cos(t * Mathf.PI / 2f);
                case Ease.OutSine: return Mathf.Sin(t * Mathf.PI / 2f);
                case Ease.InOutSine: return -(Mathf.Cos(Mathf.PI * t) - 1f) / 2f;
                case Ease.InQuad: return t * t;
                case Ease.Unset:
                case Ease.OutQuad: return 1f - (1f - t) * (1f - t);
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : 1f - Mathf.Pow(-2f * t + 2f, 2f) / 2f;
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return 1f - Mathf.Pow(1f - t, 3f);
                case Ease.InOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - Mathf.Pow(-2f * t + 2f, 3f) / 2f;
                case Ease.InQuart: return t * t * t * t;
                case Ease.OutQuart: return 1f - Mathf.Pow(1f - t, 4f);
                case Ease.InOutQuart: return t < 0.5f ? 8f * t * t * t * t : 1f - Mathf.Pow(-2f * t + 2f, 4f) / 2f;
                case Ease.InQuint: return t * t * t * t * t;
                case Ease.OutQuint: return 1f - Mathf.Pow(1f - t, 5f);
                case Ease.InOutQuint: return t < 0.5f ? 16f * t * t * t * t * t : 1f - Mathf.Pow(-2f * t + 2f, 5f) / 2f;
                case Ease.InExpo: return t <= 0f ? 0f : Mathf.Pow(2f, 10f * t - 10f);
                case Ease.OutExpo: return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
                case Ease.InOutExpo:
                    if (t <= 0f || t >= 1f) return t;
                    return t < 0.5f ? Mathf.Pow(2f, 20f * t - 10f) / 2f : (2f - Mathf.Pow(2f, -20f * t + 10f)) / 2f;
                case Ease.InCirc: return 1f - Mathf.Sqrt(1f - t * t);
                case Ease.OutCirc: return Mathf.Sqrt(1f - (t - 1f) * (t - 1f));
                case Ease.InOutCirc:
                    return t < 0.5f ? (1f - Mathf.Sqrt(1f - 4f * t * t)) / 2f : (Mathf.Sqrt(1f - Mathf.Pow(-2f * t + 2f, 2f)) + 1f) / 2f;
                case Ease.InElastic:
                    if (t <= 0f || t >= 1f) return t;
                    return -Mathf.Pow(2f, 10f * t - 10f) * Mathf.Sin((t * 10f - 10.75f) * C4);
                case Ease.OutElastic:
                    if (t <= 0f || t >= 1f) return t;
                    return Mathf.Pow(2f, -10f * t) * Mathf.Sin((t * 10f - 0.75f) * C4) + 1f;
                case Ease.InOutElastic:
                    if (t <= 0f || t >= 1f) return t;
                    return t < 0.5f
                        ? -(Mathf.Pow(2f, 20f * t - 10f) * Mathf.Sin((20f * t - 11.125f) * C5)) / 2f
                        : Mathf.Pow(2f, -20f * t + 10f) * Mathf.Sin((20f * t - 11.125f) * C5) / 2f + 1f;
                case Ease.InBack: return C3 * t * t * t - C1 * t * t;
                case Ease.OutBack: return 1f + C3 * Mathf.Pow(t - 1f, 3f) + C1 * Mathf.Pow(t - 1f, 2f);
                case Ease.InOutBack:
                    return t < 0.5f
                        ? Mathf.Pow(2f * t, 2f) * ((C2 + 1f) * 2f * t - C2) / 2f
                        : (Mathf.Pow(2f * t - 2f, 2f) * ((C2 + 1f) * (t * 2f - 2f) + C2) + 2f) / 2f;
                case Ease.InBounce: return 1f - OutBounce(1f - t);
                case Ease.OutBounce: return OutBounce(t);
                case Ease.InOutBounce: return t < 0.5f ? (1f - OutBounce(1f - 2f * t)) / 2f : (1f + OutBounce(2f * t - 1f)) / 2f;
                case Ease.INTERNAL_Zero: return t >= 1f ? 1f : 0f;
                case Ease.INTERNAL_Custom: return curve != null ? curve.Evaluate(t) : t;
                default: return t;
            }
        }

        private static float OutBounce(float t)
        {
            const float n1 = 7.5625f;
            const float d1 = 2.75f;
            if (t < 1f / d1) return n1 * t * t;
            if (t < 2f / d1) return n1 * (t -= 1.5f / d1) * t + 0.75f;
            if (t < 2.5f / d1) return n1 * (t -= 2.25f / d1) * t + 0.9375f;
            return n1 * (t -= 2.625f / d1) * t + 0.984375f;
        }
    }
}
