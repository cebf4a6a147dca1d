// Stand-in for DOTween (DG.Tweening): DOTween.To/Kill and the manager that advances tweens over the engine's frames.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;
using Object = UnityEngine.Object;

namespace DG.Tweening
{
    public static class DOTween
    {
        public static Tween To(Func<float> getter, Action<float> setter, float endValue, float duration)
            => TweenManager.Value(null, getter, setter, endValue, duration, Mathf.LerpUnclamped);

        public static Tween To(Func<Vector2> getter, Action<Vector2> setter, Vector2 endValue, float duration)
            => TweenManager.Value(null, getter, setter, endValue, duration, Vector2.LerpUnclamped);

        // Kills every tween on the target; complete = each jumps to its end and calls OnComplete first.
        public static void Kill(object target, bool complete = false)
        {
            foreach (var t in TweenManager.tweens.ToArray())
                if (!t.killed && t.target != null && ReferenceEquals(t.target, target)) t.Kill(complete);
        }
    }

    // Advances the live tweens once per engine frame (before the Update calls), by scaled time.
    // A tween whose target object has been destroyed stops without its callback.
    static class TweenManager
    {
        internal static readonly List<Tween> tweens = new List<Tween>();

        static TweenManager()
        {
            EngineLoop.BeforeUpdate += Update;
            EngineLoop.OnReset += tweens.Clear;
        }

        internal static void Add(Tween t) => tweens.Add(t);

        static void Update()
        {
            float dt = Time.deltaTime;
            foreach (var t in tweens.ToArray())
            {
                if (t.killed) continue;
                if (t.target is Object o && o == null) { t.killed = true; continue; }
                if (t.Advance(dt)) t.Finish();
            }
            tweens.RemoveAll(t => t.killed);
        }

        // A tween of one value from its current value (read when the delay ends) to end.
        internal static Tween Value<T>(object target, Func<T> get, Action<T> set, T end, float duration, Func<T, T, float, T> lerp)
        {
            var t = new Tween(target, duration);
            T start = default;
            t.capture = () => start = get();
            t.apply = k => set(lerp(start, end, k));
            t.reverse = () => { start = end; end = get(); t.capture = null; set(start); };
            return t;
        }

        // A tween that moves a value away from where it starts and back to it (punch, shake, jump).
        internal static Tween Offset<T>(object target, Func<T> get, Action<T> set, float duration, Func<T, float, T> at)
        {
            var t = new Tween(target, duration);
            T start = default;
            t.capture = () => start = get();
            t.apply = k => set(at(start, k));
            return t;
        }
    }
}
