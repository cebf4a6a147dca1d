/*
 * Each public tween builds a lerp step and an exact final step for its value type and hands both
 * to Run. Run waits out the delay frame by frame, then calls the step with eased progress between
 * 0 and 1.
 */
using System;
using System.Collections;
using UnityEngine;

namespace TelneRen.Tweening
{
    // Coroutine tweens: run them with StartCoroutine. Each frame onUpdate gets the eased value; the frame the
    // duration is reached it gets exactly `to`, then onEnd runs. Time is scaled unless ignoreTimeScale.
    public static class TweenUtils
    {
        public static IEnumerator TweenFloat(float from, float to, float duration, float delay, EaseType easeType, Action<float> onUpdate, Action onEnd = null, bool ignoreTimeScale = false)
        {
            // from and to are captured at call time, e.g. 0 to 10 at progress 0.3 gives 3.
            return Run(duration, delay, easeType, t => onUpdate(from + (to - from) * t), () => onUpdate(to), onEnd, ignoreTimeScale);
        }

        public static IEnumerator TweenVector2(Vector2 from, Vector2 to, float duration, float delay, EaseType easeType, Action<Vector2> onUpdate, Action onEnd = null, bool ignoreTimeScale = false)
        {
            return Run(duration, delay, easeType, t => onUpdate(from + (to - from) * t), () => onUpdate(to), onEnd, ignoreTimeScale);
        }

        public static IEnumerator TweenVector3(Vector3 from, Vector3 to, float duration, float delay, EaseType easeType, Action<Vector3> onUpdate, Action onEnd = null, bool ignoreTimeScale = false)
        {
            return Run(duration, delay, easeType, t => onUpdate(from + (to - from) * t), () => onUpdate(to), onEnd, ignoreTimeScale);
        }

        private static float Ease(EaseType easeType, float t)
        {
            switch (easeType)
            {
                case EaseType.CubicOut:
                    // Computes 1 + (t - 1)^3, e.g. t 0.5 gives 0.875: fast at first, slowing
                    // toward the end.
                    t -= 1f;
                    return t * t * t + 1f;
                default:
                    return t;
            }
        }

        private static IEnumerator Run(float duration, float delay, EaseType easeType, Action<float> step, Action last, Action onEnd, bool ignoreTimeScale)
        {
            // A zero delay skips this loop without yielding a frame.
            for (float waited = 0f; waited < delay; waited += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime)
            {
                yield return null;
            }
            // A zero or negative duration skips the loop, avoiding the division, so the final
            // value arrives in the same frame.
            for (float elapsed = 0f; elapsed < duration; elapsed += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime)
            {
                step(Ease(easeType, elapsed / duration));
                yield return null;
            }
            last();
            if (onEnd != null)
            {
                onEnd();
            }
        }
    }
}
