// Stand-in for DOTween (namespace DG.Tweening): tweens that move a value to its end value over their
// duration on the engine clock (scaled time, stepped from PlayerLoop.Updated), then run OnComplete.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T value);
    public delegate void TweenCallback();

    public enum Ease { OutQuad, InOutQuad, OutSine }

    public abstract class Tween
    {
        internal float duration, delay, elapsed;
        internal Ease ease = Ease.OutQuad;
        internal TweenCallback onComplete;
        internal bool active = true, started;

        /// <summary>Moves the tween on by deltaTime; false once it has finished or was killed.</summary>
        internal bool Step(float deltaTime)
        {
            if (!active) return false;
            if (delay > 0)
            {
                delay -= deltaTime;
                if (delay > 0) return true;
                deltaTime = -delay;
                delay = 0;
            }
            if (!started) { started = true; Begin(); }
            elapsed += deltaTime;
            if (elapsed < duration)
            {
                Apply(Evaluate(ease, elapsed / duration));
                return true;
            }
            Apply(1);
            active = false;
            onComplete?.Invoke();
            return false;
        }

        /// <summary>Reads the start value (when the tween starts, after its delay).</summary>
        internal abstract void Begin();
        /// <summary>Sets the target to the value at that eased part (0 to 1) of the way.</summary>
        internal abstract void Apply(float t);

        static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.InOutQuad: return t < 0.5f ? 2 * t * t : 1 - 2 * (1 - t) * (1 - t);
                case Ease.OutSine: return (float)Math.Sin(t * Math.PI / 2);
                default: return 1 - (1 - t) * (1 - t);
            }
        }
    }

    public abstract class Tweener : Tween
    {
        /// <summary>Makes the tween go from its end value to the value the target has now.</summary>
        internal abstract void Reverse();
    }

    sealed class ValueTweener<T> : Tweener
    {
        readonly DOGetter<T> getter;
        readonly DOSetter<T> setter;
        readonly Func<T, T, float, T> lerp;
        T start, end;
        bool fixedStart;

        public ValueTweener(DOGetter<T> getter, DOSetter<T> setter, T end, float duration, Func<T, T, float, T> lerp)
        {
            this.getter = getter;
            this.setter = setter;
            this.end = end;
            this.duration = duration;
            this.lerp = lerp;
        }

        internal override void Begin()
        {
            if (!fixedStart) start = getter();
        }

        internal override void Apply(float t) => setter(lerp(start, end, t));

        internal override void Reverse()
        {
            start = end;
            end = getter();
            fixedStart = true;
            setter(start);
        }
    }

    public static class DOTween
    {
        static readonly List<Tween> running = new List<Tween>();
        static bool hooked;

        public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration) =>
            Run(new ValueTweener<Vector2>(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t));

        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration) =>
            Run(new ValueTweener<Vector3>(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t));

        internal static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) =>
            Run(new ValueTweener<float>(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t));

        static Tweener Run(Tweener tween)
        {
            if (!hooked)
            {
                hooked = true;
                PlayerLoop.Updated += Update;
            }
            running.Add(tween);
            return tween;
        }

        static void Update()
        {
            foreach (var tween in running.ToArray())
            {
                bool alive;
                try { alive = tween.Step(Time.deltaTime); }
                catch (Exception e)
                {
                    // As DOTween's safe mode: a tween whose target or callback throws is dropped, the game goes on.
                    Debug.LogWarning("DOTween: a tween threw and was killed: " + e.Message);
                    tween.active = false;
                    alive = false;
                }
                if (!alive) running.Remove(tween);
            }
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration) =>
            DOTween.To(() => target.localPosition.x, x =>
            {
                var p = target.localPosition;
                p.x = x;
                target.localPosition = p;
            }, endValue, duration);
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        /// <summary>The target jumps to the given end value now and the tween takes it back to where it was.</summary>
        public static Tweener From(this Tweener t)
        {
            t.Reverse();
            return t;
        }
    }

    public static class TweenExtensions
    {
        /// <summary>True until the tween finishes or is killed.</summary>
        public static bool IsActive(this Tween t) => t != null && t.active;

        /// <summary>Stops the tween where it is.</summary>
        public static void Kill(this Tween t) => t.active = false;
    }
}
