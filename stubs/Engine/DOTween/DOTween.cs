// Stand-in for DG.Tweening (DOTween): tweens advanced by the loop (EngineLoop.Tweens, Time.deltaTime)
// with the easing curve their Ease names, the shortcuts the project calls (DOVirtual, DOFade, DOSizeDelta,
// DOScale, DOKill) and the settings (SetEase, SetTarget, SetDelay, OnComplete). As in DOTween's safe
// mode, a tween whose target is destroyed, or whose update throws, is killed instead of failing every frame.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    /// <summary>
    /// A tween joins a shared list when created, takes its start values on the first frame it
    /// applies after any delay, and leaves the list when it finishes, is killed or loses its
    /// target. Ease here holds only eight of DOTween's curves, and a tween starts with OutQuad,
    /// DOTween's default.
    /// </summary>
    public enum Ease
    {
        Linear,
        InOutSine,
        OutQuad,
        InOutQuad,
        OutExpo,
        OutCirc,
        InOutCirc,
        InOutBack
    }

    /// <summary>
    /// A tween here plays once, with no pause, rewind, restart or loops, unlike DOTween's tweens.
    /// </summary>
    public abstract class Tween
    {
        private object _target;
        private readonly float _duration;
        private readonly Func<Action<float>> _start;
        private Action<float> _apply;
        private float _elapsed;

        internal Ease EaseType = Ease.OutQuad;
        internal float Delay;
        internal Action CompleteAction;
        internal event Action Finished;

        internal Tween(object target, float duration, Func<Action<float>> start)
        {
            _target = target;
            _duration = duration;
            _start = start;
            IsActive = true;
            DOTween.Add(this);
        }

        internal bool IsActive { get; private set; }
        internal object Target { set => _target = value; }
        internal bool HasTarget(object target) => target != null && ReferenceEquals(_target, target);

        public void Kill(bool complete = false)
        {
            if (!IsActive)
                return;
            if (complete)
            {
                Apply(1f);
                IsActive = false;
                CompleteAction?.Invoke();
            }
            Stop();
        }

        internal void Update(float deltaTime)
        {
            if (_target is UnityEngine.Object unityTarget && (unityTarget == null || unityTarget is Component c && c.gameObject == null))
            {
                Debug.LogWarning("DOTween: the target of a tween was destroyed; the tween is killed.");
                Stop();
                return;
            }
            if (_apply == null)
            {
                Delay -= deltaTime;
                if (Delay > 0f)
                    return;
                deltaTime = -Delay;
            }
            _elapsed += deltaTime;
            float progress = _duration <= 0f ? 1f : Math.Min(_elapsed / _duration, 1f);
            Apply(progress);
            if (progress < 1f)
                return;
            IsActive = false;
            CompleteAction?.Invoke();
            Stop();
        }

        private void Apply(float progress)
        {
            _apply ??= _start();
            _apply(Easing.Evaluate(EaseType, progress));
        }

        private void Stop()
        {
            IsActive = false;
            DOTween.Remove(this);
            Action finished = Finished;
            Finished = null;
            finished?.Invoke();
        }
    }

    public sealed class Tweener : Tween
    {
        internal Tweener(object target, float duration, Func<Action<float>> start) : base(target, duration, start)
        {
        }
    }

    public static class DOTween
    {
        private static readonly List<Tween> Active = new();

        static DOTween() => EngineLoop.Tweens += Update;

        internal static void Add(Tween tween)
        {
            lock (Active)
                Active.Add(tween);
        }

        internal static void Remove(Tween tween)
        {
            lock (Active)
                Active.Remove(tween);
        }

        internal static Tween[] Snapshot()
        {
            lock (Active)
                return Active.ToArray();
        }

        /// <summary>
        /// Every tween advances by the scaled Time.deltaTime, while DOTween also offers independent
        /// updates and its own time scales, which this stub lacks.
        /// </summary>
        private static void Update()
        {
            foreach (Tween tween in Snapshot())
            {
                if (!tween.IsActive)
                    continue;
                try
                {
                    tween.Update(Time.deltaTime);
                }
                catch (Exception e)
                {
                    Debug.LogWarning($"DOTween: a tween's update threw and the tween is killed: {e}");
                    tween.Kill();
                }
            }
        }
    }

    public static class DOVirtual
    {
        public static Tweener Float(float from, float to, float duration, Action<float> onVirtualUpdate) =>
            new(null, duration, () => t => onVirtualUpdate(Lerp.Float(from, to, t)));

        public static Tweener Vector3(UnityEngine.Vector3 from, UnityEngine.Vector3 to, float duration, Action<UnityEngine.Vector3> onVirtualUpdate) =>
            new(null, duration, () => t => onVirtualUpdate(Lerp.Vector(from, to, t)));

        public static Tweener Color(UnityEngine.Color from, UnityEngine.Color to, float duration, Action<UnityEngine.Color> onVirtualUpdate) =>
            new(null, duration, () => t => onVirtualUpdate(new UnityEngine.Color(Lerp.Float(from.r, to.r, t),
                Lerp.Float(from.g, to.g, t), Lerp.Float(from.b, to.b, t), Lerp.Float(from.a, to.a, t))));
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration) =>
            new(target, duration, () =>
            {
                float from = target.alpha;
                return t => target.alpha = Lerp.Float(from, endValue, t);
            });

        public static Tweener DOFade(this Graphic target, float endValue, float duration) =>
            new(target, duration, () =>
            {
                float from = target.color.a;
                return t =>
                {
                    Color color = target.color;
                    color.a = Lerp.Float(from, endValue, t);
                    target.color = color;
                };
            });

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration) =>
            new(target, duration, () =>
            {
                Vector2 from = target.sizeDelta;
                return t => target.sizeDelta = Lerp.Vector(from, endValue, t);
            });

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
            new(target, duration, () =>
            {
                Vector3 from = target.localScale;
                return t => target.localScale = Lerp.Vector(from, endValue, t);
            });

        /// <summary>
        /// DOKill returns nothing in this stub, unlike DOTween, whose DOKill returns the number of
        /// tweens killed.
        /// </summary>
        public static void DOKill(this Component target, bool complete = false)
        {
            foreach (Tween tween in DOTween.Snapshot())
            {
                if (tween.HasTarget(target))
                    tween.Kill(complete);
            }
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T tween, Ease ease) where T : Tween
        {
            tween.EaseType = ease;
            return tween;
        }

        public static T SetTarget<T>(this T tween, object target) where T : Tween
        {
            tween.Target = target;
            return tween;
        }

        public static T SetDelay<T>(this T tween, float delay) where T : Tween
        {
            tween.Delay = delay;
            return tween;
        }

        public static T OnComplete<T>(this T tween, Action action) where T : Tween
        {
            tween.CompleteAction = action;
            return tween;
        }
    }

    internal static class Lerp
    {
        public static float Float(float from, float to, float t) => from + (to - from) * t;

        public static Vector3 Vector(Vector3 from, Vector3 to, float t) =>
            new(Float(from.x, to.x, t), Float(from.y, to.y, t), Float(from.z, to.z, t));
    }

    // The standard (Penner) easing curves: progress 0..1 to eased 0..1, Back overshooting.
    internal static class Easing
    {
        private const float Overshoot = 1.70158f;

        public static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.InOutSine:
                    return -0.5f * (MathF.Cos(MathF.PI * t) - 1f);
                case Ease.OutQuad:
                    return -t * (t - 2f);
                case Ease.InOutQuad:
                    return t < 0.5f ? 2f * t * t : -2f * t * t + 4f * t - 1f;
                case Ease.OutExpo:
                    return t >= 1f ? 1f : 1f - MathF.Pow(2f, -10f * t);
                case Ease.OutCirc:
                    return MathF.Sqrt(1f - (t - 1f) * (t - 1f));
                case Ease.InOutCirc:
                    return t < 0.5f
                        ? 0.5f * (1f - MathF.Sqrt(1f - 4f * t * t))
                        : 0.5f * (MathF.Sqrt(1f - (2f * t - 2f) * (2f * t - 2f)) + 1f);
                case Ease.InOutBack:
                    const float s = Overshoot * 1.525f;
                    return t < 0.5f
                        ? 0.5f * (2f * t) * (2f * t) * ((s + 1f) * 2f * t - s)
                        : 0.5f * ((2f * t - 2f) * (2f * t - 2f) * ((s + 1f) * (2f * t - 2f) + s) + 2f);
                default:
                    return t;
            }
        }
    }
}
