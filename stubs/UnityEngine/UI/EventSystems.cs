// Stand-in for the Unity engine (UnityEngine.EventSystems): UIBehaviour, PointerEventData and the pointer handler interfaces.
using System;
using System.Linq;

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    // Screen pixels, (0,0) lower-left. pressEventCamera is null: every canvas is screen space.
    public class PointerEventData
    {
        internal PointerEventData() { }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public Camera pressEventCamera => null;
    }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }
}

namespace UnityEngine.StandIn
{
    using UnityEngine.EventSystems;

    // Unity's ExecuteEvents rules: a handler is a component implementing T that is not a disabled Behaviour; the object
    // that handles an event for a GameObject is the nearest one, going up its parents, that has such a handler.
    public static class PointerEvents
    {
        static T[] Handlers<T>(GameObject g) => g.GetComponents<T>().Where(h => !(h is Behaviour b) || b.isActiveAndEnabled).ToArray();

        public static GameObject HandlerOf<T>(GameObject g)
        {
            for (var t = g != null ? g.transform : null; t != null; t = t.parent)
                if (t.gameObject.activeInHierarchy && Handlers<T>(t.gameObject).Length > 0) return t.gameObject;
            return null;
        }

        public static bool Execute<T>(GameObject g, Action<T> call)
        {
            if (g == null) return false;
            var hs = Handlers<T>(g);
            foreach (var h in hs) call(h);
            return hs.Length > 0;
        }

        // Enter and exit go to the object and every parent, as Unity sends them along the hovered hierarchy.
        public static void ExecuteUp<T>(GameObject g, Action<T> call)
        {
            for (var t = g.transform; t != null; t = t.parent) Execute(t.gameObject, call);
        }
    }
}
