// Stand-in for DOTween (DG.Tweening): the shortcut tweens the game calls on Transform, RectTransform, CanvasGroup and Graphic.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        // Transform
        public static Tween DOMove(this Transform t, Vector3 endValue, float duration)
            => TweenManager.Value(t, () => t.position, v => t.position = v, endValue, duration, Vector3.LerpUnclamped);

        public static Tween DOMoveX(this Transform t, float endValue, float duration)
            => TweenManager.Value(t, () => t.position.x, x => t.position = new Vector3(x, t.position.y, t.position.z), endValue, duration, Mathf.LerpUnclamped);

        public static Tween DOMoveY(this Transform t, float endValue, float duration)
            => TweenManager.Value(t, () => t.position.y, y => t.position = new Vector3(t.position.x, y, t.position.z), endValue, duration, Mathf.LerpUnclamped);

        public static Tween DOLocalMoveY(this Transform t, float endValue, float duration)
            => TweenManager.Value(t, () => t.localPosition.y, y => t.localPosition = new Vector3(t.localPosition.x, y, t.localPosition.z), endValue, duration, Mathf.LerpUnclamped);

        public static Tween DOScale(this Transform t, Vector3 endValue, float duration)
            => TweenManager.Value(t, () => t.localScale, v => t.localScale = v, endValue, duration, Vector3.LerpUnclamped);

        public static Tween DOScale(this Transform t, float endValue, float duration)
            => t.DOScale(new Vector3(endValue, endValue, endValue), duration);

        // Fast: turns to the given angles; WorldAxisAdd / LocalAxisAdd: turns by them (whole turns included).
        public static Tween DORotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
            => Rotate(t, false, endValue, duration, mode);

        public static Tween DOLocalRotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
            => Rotate(t, true, endValue, duration, mode);

        static Tween Rotate(Transform t, bool local, Vector3 angles, float duration, RotateMode mode)
        {
            Quaternion Get() => local ? t.localRotation : t.rotation;
            void Set(Quaternion q) { if (local) t.localRotation = q; else t.rotation = q; }
            if (mode == RotateMode.Fast)
                return TweenManager.Value(t, Get, Set, Quaternion.Euler(angles), duration, Quaternion.SlerpUnclamped);
            return TweenManager.Offset(t, Get, Set, duration, (start, k) => mode == RotateMode.WorldAxisAdd
                ? Quaternion.Euler(angles * k) * start
                : start * Quaternion.Euler(angles * k));
        }

        // Punch: springs out along punch and back, vibrato times; elasticity scales the swing past the start.
        public static Tween DOPunchScale(this Transform t, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
            => TweenManager.Offset(t, () => t.localScale, v => t.localScale = v, duration, (s, k) => s + punch * Punch(k, vibrato, elasticity));

        public static Tween DOPunchPosition(this Transform t, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
            => TweenManager.Offset(t, () => t.localPosition, v => t.localPosition = v, duration, (s, k) => s + punch * Punch(k, vibrato, elasticity));

        static float Punch(float k, int vibrato, float elasticity)
        {
            float wave = Mathf.Sin(k * Mathf.PI * Mathf.Max(1, vibrato));
            return (wave < 0f ? wave * elasticity : wave) * (1f - k);
        }

        // Shake: vibrato random offsets a second, up to strength in x and y, dying out when fadeOut (randomness not modelled).
        public static Tween DOShakePosition(this Transform t, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
        {
            int step = -1;
            Vector3 offset = Vector3.zero;
            return TweenManager.Offset(t, () => t.localPosition, v => t.localPosition = v, duration, (s, k) =>
            {
                if (k >= 1f) return s;
                int now = (int)(k * duration * Mathf.Max(1, vibrato));
                if (now != step) { step = now; offset = Random.insideUnitCircle * strength; }
                Vector3 v = s + offset * (fadeOut ? 1f - k : 1f);
                return snapping ? new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), v.z) : v;
            });
        }

        // RectTransform
        public static Tween DOAnchorPos(this RectTransform t, Vector2 endValue, float duration, bool snapping = false)
            => TweenManager.Value(t, () => t.anchoredPosition, v => t.anchoredPosition = Snap(v, snapping), endValue, duration, Vector2.LerpUnclamped);

        public static Tween DOAnchorPosX(this RectTransform t, float endValue, float duration, bool snapping = false)
            => TweenManager.Value(t, () => t.anchoredPosition.x, x => t.anchoredPosition = Snap(new Vector2(x, t.anchoredPosition.y), snapping), endValue, duration, Mathf.LerpUnclamped);

        public static Tween DOAnchorPosY(this RectTransform t, float endValue, float duration, bool snapping = false)
            => TweenManager.Value(t, () => t.anchoredPosition.y, y => t.anchoredPosition = Snap(new Vector2(t.anchoredPosition.x, y), snapping), endValue, duration, Mathf.LerpUnclamped);

        public static Tween DOAnchorMin(this RectTransform t, Vector2 endValue, float duration)
            => TweenManager.Value(t, () => t.anchorMin, v => t.anchorMin = v, endValue, duration, Vector2.LerpUnclamped);

        public static Tween DOAnchorMax(this RectTransform t, Vector2 endValue, float duration)
            => TweenManager.Value(t, () => t.anchorMax, v => t.anchorMax = v, endValue, duration, Vector2.LerpUnclamped);

        // Jump: moves to endValue while hopping up jumpPower numJumps times.
        public static Tween DOJumpAnchorPos(this RectTransform t, Vector2 endValue, float jumpPower, int numJumps, float duration, bool snapping = false)
            => TweenManager.Offset(t, () => t.anchoredPosition, v => t.anchoredPosition = Snap(v, snapping), duration, (s, k) =>
                Vector2.LerpUnclamped(s, endValue, k) + Vector2.up * jumpPower * Mathf.Abs(Mathf.Sin(k * Mathf.PI * Mathf.Max(1, numJumps))));

        static Vector2 Snap(Vector2 v, bool snapping) => snapping ? new Vector2(Mathf.Round(v.x), Mathf.Round(v.y)) : v;

        // CanvasGroup, Graphic (Image, Text, SkeletonGraphic ...)
        public static Tween DOFade(this CanvasGroup g, float endValue, float duration)
            => TweenManager.Value(g, () => g.alpha, a => g.alpha = a, endValue, duration, Mathf.LerpUnclamped);

        public static Tween DOFade(this Graphic g, float endValue, float duration)
            => TweenManager.Value(g, () => g.color.a, a => { var c = g.color; c.a = a; g.color = c; }, endValue, duration, Mathf.LerpUnclamped);

        public static Tween DOColor(this Graphic g, Color endValue, float duration)
            => TweenManager.Value(g, () => g.color, c => g.color = c, endValue, duration, Color.LerpUnclamped);
    }
}
