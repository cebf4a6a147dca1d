// Stand-in for DOTween (DG.Tweening): the tween itself, its chain calls, eases and loop types.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease { Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, OutCubic, OutQuint, InExpo, OutExpo, InOutExpo, InCirc, OutCirc, InBack, OutBack, OutElastic, OutBounce }

    public enum LoopType { Restart, Yoyo }

    public enum RotateMode { Fast, WorldAxisAdd, LocalAxisAdd }

    // A tween waits its delay, reads its start value, then drives the value along an ease curve over its duration,
    // once per loop. TweenManager advances it each engine frame; when it ends its OnComplete is called.
    public class Tween
    {
        internal object target;
        internal float duration, delay, elapsed;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal float amplitude = float.NaN, period = float.NaN;
        internal Action onComplete;
        internal Action capture;        // reads the start value when the delay is over
        internal Action<float> apply;   // sets the value at an eased position (0 = start, 1 = end)
        internal Action reverse;        // From(): the given value becomes the start, the current one the end
        internal bool started, killed;

        internal Tween(object target, float duration)
        {
            this.target = target;
            this.duration = duration;
            TweenManager.Add(this);
        }

        // Advances by dt seconds; true when the tween has reached its end.
        internal bool Advance(float dt)
        {
            if (!started)
            {
                delay -= dt;
                if (delay > 0f) return false;
                dt = -delay;
                Begin();
            }
            elapsed += dt;
            bool done = loops >= 0 && elapsed >= duration * loops;
            ApplyAt(done ? duration * loops : elapsed);
            return done;
        }

        void Begin()
        {
            started = true;
            capture?.Invoke();
        }

        void ApplyAt(float time)
        {
            int loop = duration > 0f ? (int)(time / duration) : Math.Max(loops, 1) - 1;
            float k = duration > 0f ? time / duration - loop : 1f;
            if (loop > 0 && k <= 0f && time > 0f) { loop--; k = 1f; }
            bool backwards = loopType == LoopType.Yoyo && loop % 2 == 1;
            apply?.Invoke(Eases.Evaluate(ease, backwards ? 1f - k : k, amplitude, period));
        }

        // Jumps to the end value and calls OnComplete (Kill(true)).
        internal void Complete()
        {
            if (killed) return;
            if (!started) Begin();
            ApplyAt(duration * Math.Max(loops, 1));
            Finish();
        }

        internal void Finish()
        {
            killed = true;
            if (onComplete == null) return;
            try { onComplete(); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }

    public static class TweenSettingsExtensions
    {
        public static Tween SetEase(this Tween t, Ease ease)
        {
            if (t != null) { t.ease = ease; t.amplitude = t.period = float.NaN; }
            return t;
        }

        public static Tween SetEase(this Tween t, Ease ease, float amplitude, float period)
        {
            if (t != null) { t.ease = ease; t.amplitude = amplitude; t.period = period; }
            return t;
        }

        public static Tween SetDelay(this Tween t, float delay)
        {
            if (t != null && !t.started) t.delay = delay;
            return t;
        }

        // loops -1 = forever.
        public static Tween SetLoops(this Tween t, int loops, LoopType loopType)
        {
            if (t != null) { t.loops = loops < 0 ? -1 : Math.Max(loops, 1); t.loopType = loopType; }
            return t;
        }

        // The tween runs from the given value (set at once) to the target's current value.
        public static Tween From(this Tween t)
        {
            if (t?.reverse != null && !t.started) { t.reverse(); t.reverse = null; }
            return t;
        }

        public static Tween OnComplete(this Tween t, Action action)
        {
            if (t != null) t.onComplete = action;
            return t;
        }

        // Stops the tween where it is; complete = jump to the end and call OnComplete first. Safe on null.
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || t.killed) return;
            if (complete) t.Complete();
            else t.killed = true;
        }
    }

    static class Eases
    {
        const float HalfPi = Mathf.PI / 2f;

        public static float Evaluate(Ease ease, float t, float amplitude, float period)
        {
            if (t <= 0f) return 0f;
            if (t >= 1f) return 1f;
            float back = float.IsNaN(amplitude) ? 1.70158f : amplitude;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - Mathf.Cos(t * HalfPi);
                case Ease.OutSine: return Mathf.Sin(t * HalfPi);
                case Ease.InOutSine: return -(Mathf.Cos(Mathf.PI * t) - 1f) / 2f;
                case Ease.InQuad: return t * t;
                case Ease.OutQuad: return 1f - (1f - t) * (1f - t);
                case Ease.OutCubic: return 1f - Mathf.Pow(1f - t, 3f);
                case Ease.OutQuint: return 1f - Mathf.Pow(1f - t, 5f);
                case Ease.InExpo: return Mathf.Pow(2f, 10f * t - 10f);
                case Ease.OutExpo: return 1f - Mathf.Pow(2f, -10f * t);
                case Ease.InOutExpo: return t < 0.5f ? Mathf.Pow(2f, 20f * t - 10f) / 2f : (2f - Mathf.Pow(2f, -20f * t + 10f)) / 2f;
                case Ease.InCirc: return 1f - Mathf.Sqrt(1f - t * t);
                case Ease.OutCirc: return Mathf.Sqrt(1f - (t - 1f) * (t - 1f));
                case Ease.InBack: return (back + 1f) * t * t * t - back * t * t;
                case Ease.OutBack: return 1f + (back + 1f) * Mathf.Pow(t - 1f, 3f) + back * Mathf.Pow(t - 1f, 2f);
                case Ease.OutElastic: return OutElastic(t, float.IsNaN(amplitude) ? 1f : amplitude, float.IsNaN(period) ? 0.3f : period);
                case Ease.OutBounce: return OutBounce(t);
                default: return t;
            }
        }

        static float OutElastic(float t, float a, float p)
        {
            float s;
            if (a < 1f) { a = 1f; s = p / 4f; }
            else s = p / (2f * Mathf.PI) * Mathf.Asin(1f / a);
            return a * Mathf.Pow(2f, -10f * t) * Mathf.Sin((t - s) * (2f * Mathf.PI) / p) + 1f;
        }

        static float OutBounce(float t)
        {
            const float n = 7.5625f, d = 2.75f;
            if (t < 1f / d) return n * t * t;
            if (t < 2f / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
            if (t < 2.5f / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
            t -= 2.625f / d;
            return n * t * t + 0.984375f;
        }
    }
}
