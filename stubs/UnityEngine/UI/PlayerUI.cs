// Stand-in for the Unity engine (UnityEngine.UI): the player's click, type, choose and drag on the UI, and what `show` tells of it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine.StandIn
{
    public static partial class PlayerHooks
    {
        static partial void RegisterUI()
        {
            Commands["click"] = Click;
            Commands["type"] = TypeText;
            Commands["choose"] = Choose;
            Commands["drag"] = Drag;
            Describers.Add(Describe);
            Hidden = g => g.GetComponents<CanvasGroup>().Any(c => c.enabled && c.alpha <= 0.01f) || g.GetComponents<Canvas>().Any(c => !c.enabled);
        }

        // Under an enabled CanvasGroup that does not block raycasts, the pointer goes through.
        static bool PassesThrough(GameObject g)
        {
            for (var t = g.transform; t != null; t = t.parent)
                if (t.GetComponents<CanvasGroup>().Any(c => c.enabled && !c.blocksRaycasts)) return true;
            return false;
        }

        static Vector2 ScreenPoint(GameObject g)
            => g.transform is RectTransform rt ? ScreenSpace.ScreenRect(rt).center : ScreenSpace.ToScreen(g.transform, g.transform.position);

        // The pointer's press: enter (object and parents), down; then up, click, exit. The click goes to the nearest
        // IPointerClickHandler (Button, Toggle ...) from the object up.
        static string Click(GameObject target, string[] args)
        {
            if (PassesThrough(target)) return $"{target.name} does not take the pointer (CanvasGroup blocksRaycasts off)";
            if (target.GetComponent<Graphic>() is Graphic own && !own.enabled) return $"{target.name} does not take the pointer (its graphic is off)";
            var clicked = PointerEvents.HandlerOf<IPointerClickHandler>(target);
            var press = PointerEvents.HandlerOf<IPointerDownHandler>(target) ?? clicked;
            if (press == null) return $"nothing to click on {target.name}";
            var s = clicked != null ? clicked.GetComponent<Selectable>() : null;
            bool interactable = s == null || s.IsInteractable();
            var e = new PointerEventData { position = ScreenPoint(target) };
            e.pressPosition = e.position;
            PointerEvents.ExecuteUp<IPointerEnterHandler>(target, h => h.OnPointerEnter(e));
            PointerEvents.Execute<IPointerDownHandler>(press, h => h.OnPointerDown(e));
            PointerEvents.Execute<IPointerUpHandler>(press, h => h.OnPointerUp(e));
            PointerEvents.Execute<IPointerClickHandler>(clicked, h => h.OnPointerClick(e));
            PointerEvents.ExecuteUp<IPointerExitHandler>(target, h => h.OnPointerExit(e));
            return !interactable ? $"{clicked.name} is not interactable" : $"clicked {(clicked ?? press).name}";
        }

        static string TypeText(GameObject target, string[] args)
        {
            var field = target.GetComponent<InputField>() ?? target.GetComponentInChildren<InputField>();
            if (field == null) return $"{target.name} has no input field";
            if (!field.IsInteractable()) return $"{field.name} is not interactable";
            var text = args.Length > 0 ? args[0] : "";
            field.Type(text);
            return $"typed \"{text}\" into {field.name}";
        }

        static string Choose(GameObject target, string[] args)
        {
            var d = target.GetComponent<Dropdown>() ?? target.GetComponentInChildren<Dropdown>();
            if (d == null) return $"{target.name} has no dropdown";
            if (!d.IsInteractable()) return $"{d.name} is not interactable";
            var pick = string.Join(" ", args);
            if (!int.TryParse(pick, out var i)) i = d.options.FindIndex(o => string.Equals(o.text, pick, StringComparison.OrdinalIgnoreCase));
            if (i < 0 || i >= d.options.Count) return $"{d.name} has no option {pick} (0..{d.options.Count - 1})";
            d.value = i;
            return $"chose {i} \"{d.options[i].text}\" in {d.name}";
        }

        // Pointer down on the object at (X1,Y1), one frame; begin drag and drag steps along the line, a frame each; then
        // end drag, drop on the handler above the topmost raycast target under (X2,Y2), pointer up, exit. The mouse
        // (Input.mousePosition, Mouse0) follows the pointer for scripts that read it.
        static string Drag(GameObject target, string[] args)
        {
            var n = args.Select(a => float.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out var f) ? f : float.NaN).ToArray();
            if (n.Length != 4 || n.Any(float.IsNaN)) return "usage: drag NAME X1 Y1 X2 Y2 (screen pixels, 1280x720, origin lower-left)";
            if (PassesThrough(target)) return $"{target.name} does not take the pointer (CanvasGroup blocksRaycasts off)";
            Vector2 from = new Vector2(n[0], n[1]), to = new Vector2(n[2], n[3]);
            var press = PointerEvents.HandlerOf<IPointerDownHandler>(target);
            var dragged = PointerEvents.HandlerOf<IDragHandler>(target);
            var e = new PointerEventData { position = from, pressPosition = from };
            Input.SetMousePosition(from);
            Input.SetKey(KeyCode.Mouse0, true);
            PointerEvents.ExecuteUp<IPointerEnterHandler>(target, h => h.OnPointerEnter(e));
            PointerEvents.Execute<IPointerDownHandler>(press, h => h.OnPointerDown(e));
            EngineLoop.Step();
            int steps = Mathf.Clamp(Mathf.CeilToInt(Vector2.Distance(from, to) / 20f), 2, 60);
            for (int i = 1; i <= steps; i++)
            {
                var p = Vector2.Lerp(from, to, (float)i / steps);
                e.delta = p - e.position;
                e.position = p;
                Input.SetMousePosition(p);
                if (i == 1) PointerEvents.Execute<IBeginDragHandler>(dragged, h => h.OnBeginDrag(e));
                PointerEvents.Execute<IDragHandler>(dragged, h => h.OnDrag(e));
                EngineLoop.Step();
            }
            e.delta = Vector2.zero;
            PointerEvents.Execute<IEndDragHandler>(dragged, h => h.OnEndDrag(e));
            var dropOn = dragged != null ? PointerEvents.HandlerOf<IDropHandler>(TopmostAt(to)) : null;
            PointerEvents.Execute<IDropHandler>(dropOn, h => h.OnDrop(e));
            PointerEvents.Execute<IPointerUpHandler>(press, h => h.OnPointerUp(e));
            PointerEvents.ExecuteUp<IPointerExitHandler>(target, h => h.OnPointerExit(e));
            Input.SetKey(KeyCode.Mouse0, false);
            var what = dragged ?? press;
            return (what != null ? $"dragged {what.name}" : $"dragged over {target.name} (no pointer handler)") + (dropOn != null ? $", dropped on {dropOn.name}" : "");
        }

        // Raycast targets: active, enabled Graphics with raycastTarget, not under a CanvasGroup that lets the pointer
        // through, whose screen rect holds the point. The topmost is the last in hierarchy order (roots in creation order).
        public static GameObject TopmostAt(Vector2 point)
        {
            GameObject top = null;
            foreach (var root in Object.FindObjectsOfType<Transform>().Where(t => t.parent == null))
                foreach (var g in root.GetComponentsInChildren<Graphic>())
                    if (g.isActiveAndEnabled && g.raycastTarget && g.rectTransform != null && ScreenSpace.ScreenRect(g.rectTransform).Contains(point) && !PassesThrough(g.gameObject))
                        top = g.gameObject;
            return top;
        }

        static string Describe(GameObject g)
        {
            var parts = new List<string>();
            foreach (var c in g.GetComponents<Component>())
                switch (c)
                {
                    case Graphic gr when !gr.enabled || gr.color.a * gr.drawnAlpha <= 0.01f: break;
                    case Text t: parts.Add(Quote(t.text)); break;
                    case Image i when i.sprite != null: parts.Add($"[image {i.sprite.name}{(i.fillAmount < 1f ? $" {Mathf.RoundToInt(i.fillAmount * 100f)}%" : "")}{Tint(i.color)}]"); break;
                    case Button b: parts.Add(b.IsInteractable() ? "[button]" : "[button, not interactable]"); break;
                    case Toggle t: parts.Add(t.isOn ? "[toggle on]" : "[toggle off]"); break;
                    case InputField f: parts.Add($"[input {Quote(f.text)}{(f.IsInteractable() ? "" : ", not interactable")}]"); break;
                    case Dropdown d: parts.Add($"[dropdown {d.value}/{d.options.Count}{(d.value < d.options.Count ? " " + Quote(d.options[d.value].text) : "")}]"); break;
                    case Slider s: parts.Add($"[slider {s.value.ToString("0.##", CultureInfo.InvariantCulture)}]"); break;
                }
            if (g.transform is RectTransform rt && (g.GetComponent<IDragHandler>() != null || g.GetComponent<IPointerDownHandler>() != null))
            {
                var r = ScreenSpace.ScreenRect(rt);
                parts.Add(FormattableString.Invariant($"[drag area {r.xMin:0},{r.yMin:0} to {r.xMax:0},{r.yMax:0}]"));
            }
            return string.Join("  ", parts);
        }

        // An image drawn in a colour other than white (a black silhouette shows " tint #000000").
        static string Tint(Color c)
            => c.r >= 1f && c.g >= 1f && c.b >= 1f ? "" : $" tint #{(int)(c.r * 255):X2}{(int)(c.g * 255):X2}{(int)(c.b * 255):X2}";

        static string Quote(string s) => "\"" + (s ?? "").Replace("\n", "\\n") + "\"";
    }
}
