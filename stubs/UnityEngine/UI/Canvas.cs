// Stand-in for the Unity engine (UnityEngine.UI): Canvas, CanvasGroup, CanvasScaler, GraphicRaycaster, RectTransformUtility and the screen rule.
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;

namespace UnityEngine
{
    // Every root Canvas is a screen-space canvas of Screen.width x Screen.height pixels (1280x720): its rect's lower-left
    // corner is screen (0,0), whatever its world position; no scaling. UI outside any canvas reads world x,y as pixels.
    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour
    {
        public Camera worldCamera;

        internal bool isRoot => transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null;

        // On waking, a root canvas takes the screen size; its descendants keep their anchored positions, as in Unity.
        void Awake()
        {
            if (!isRoot) return;
            var rt = (RectTransform)transform;
            var inner = rt.GetComponentsInChildren<RectTransform>(true).Where(r => r != rt).ToArray();
            var kept = inner.Select(r => r.anchoredPosition).ToArray();
            rt.sizeDelta = new Vector2(Screen.width, Screen.height);
            for (int i = 0; i < inner.Length; i++) inner[i].anchoredPosition = kept[i];
        }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true, blocksRaycasts = true;
    }

    public static class RectTransformUtility
    {
        // The camera is not used: every canvas is screen space. Returns true, as Unity does for a screen-space canvas.
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = rect.InverseTransformPoint(ScreenSpace.ToWorld(rect, screenPoint));
            return true;
        }
    }
}

namespace UnityEngine.UI
{
    public class CanvasScaler : UIBehaviour { }
    public class GraphicRaycaster : UIBehaviour { }
}

namespace UnityEngine.StandIn
{
    public static class ScreenSpace
    {
        static RectTransform RootCanvas(Transform t)
        {
            RectTransform found = null;
            for (; t != null; t = t.parent) if (t.GetComponent<Canvas>() != null) found = t as RectTransform;
            return found;
        }

        public static Vector2 ToScreen(Transform inCanvasOf, Vector3 world)
        {
            var c = RootCanvas(inCanvasOf);
            if (c == null) return world;
            var local = c.InverseTransformPoint(world);
            return new Vector2(local.x - c.rect.x, local.y - c.rect.y);
        }

        public static Vector3 ToWorld(Transform inCanvasOf, Vector2 screen)
        {
            var c = RootCanvas(inCanvasOf);
            return c == null ? (Vector3)screen : c.TransformPoint(new Vector3(screen.x + c.rect.x, screen.y + c.rect.y, 0f));
        }

        // The screen-pixel bounds of a RectTransform (its four corners, axis-aligned).
        public static Rect ScreenRect(RectTransform rt)
        {
            var corners = new Vector3[4];
            rt.GetWorldCorners(corners);
            var s = corners.Select(w => ToScreen(rt, w)).ToArray();
            float x0 = s.Min(p => p.x), y0 = s.Min(p => p.y);
            return new Rect(x0, y0, s.Max(p => p.x) - x0, s.Max(p => p.y) - y0);
        }
    }
}
