using System.Collections.Generic;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace Game.Tests.UI
{
    public class UIStandInTests
    {
        static readonly List<string> log = new List<string>();

        class Recorder : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IDropHandler
        {
            public void OnPointerDown(PointerEventData e) => log.Add($"{name} down {e.position} frame {Time.frameCount}");
            public void OnBeginDrag(PointerEventData e) => log.Add($"{name} begin");
            public void OnDrag(PointerEventData e) { if (log[log.Count - 1] != $"{name} drag") log.Add($"{name} drag"); }
            public void OnEndDrag(PointerEventData e) => log.Add($"{name} end {e.position} frame {Time.frameCount}");
            public void OnPointerUp(PointerEventData e) => log.Add($"{name} up");
            public void OnDrop(PointerEventData e)
            {
                RectTransformUtility.ScreenPointToLocalPointInRectangle((RectTransform)transform, e.position, null, out var local);
                log.Add($"{name} drop at {local}");
            }
        }

        class Panel : MonoBehaviour { public int presses; public void Pressed() => presses++; }

        [SetUp]
        public void Clean() { EngineLoop.Reset(); log.Clear(); }

        // Anchored at the canvas's lower-left corner: anchoredPosition is the centre in screen pixels.
        static GameObject Box(string name, Transform parent, float x, float y, float size)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            var rt = (RectTransform)go.transform;
            rt.anchorMin = rt.anchorMax = Vector2.zero;
            rt.sizeDelta = new Vector2(size, size);
            rt.anchoredPosition = new Vector2(x, y);
            go.AddComponent<Image>();
            return go;
        }

        [Test]
        public void DragRunsAcrossFramesAndDropsOnTheTopmostTargetUnderTheEnd()
        {
            var canvas = new GameObject("Canvas", typeof(RectTransform));
            var holder = Box("Holder", canvas.transform, 100, 100, 80);
            canvas.AddComponent<Canvas>();
            holder.AddComponent<Recorder>();
            Box("Back", canvas.transform, 600, 300, 200).AddComponent<Recorder>();
            Box("Front", canvas.transform, 650, 300, 100).AddComponent<Recorder>();
            Box("Ghost", canvas.transform, 640, 300, 50).AddComponent<CanvasGroup>().blocksRaycasts = false;

            var reply = PlayerHooks.Commands["drag"](holder, new[] { "100", "100", "640", "300" });

            Assert.That(reply, Is.EqualTo("dragged Holder, dropped on Front"));
            Assert.That(log[0], Is.EqualTo("Holder down (100.0, 100.0) frame 0"));
            Assert.That(log.GetRange(1, 5), Is.EqualTo(new[] { "Holder begin", "Holder drag", "Holder end (640.0, 300.0) frame 30", "Front drop at (-10.0, 0.0)", "Holder up" }));
        }
        [Test]
        public void ClickedTogglesKeepOneOnInTheirGroup()
        {
            var group = new GameObject("Group").AddComponent<ToggleGroup>();
            Toggle Make(string name) { var t = new GameObject(name).AddComponent<Toggle>(); t.group = group; t.onValueChanged.AddListener(on => log.Add($"{name} {on}")); return t; }
            Toggle a = Make("A"), b = Make("B");
            a.isOn = true;
            var click = PlayerHooks.Commands["click"];
            click(b.gameObject, new string[0]);
            click(b.gameObject, new string[0]);
            Assert.That((a.isOn, b.isOn), Is.EqualTo((false, true)));
            group.allowSwitchOff = true;
            click(b.gameObject, new string[0]);
            Assert.That(log, Is.EqualTo(new[] { "A True", "A False", "B True", "B False" }));
        }

        [Test]
        public void TypeAndChooseRaiseTheFieldEvents()
        {
            var field = new GameObject("Name").AddComponent<InputField>();
            field.onValueChanged.AddListener(v => log.Add("changed " + v));
            field.onEndEdit.AddListener(v => log.Add("end " + v));
            var dropdown = new GameObject("Country").AddComponent<Dropdown>();
            dropdown.captionText = new GameObject("Label").AddComponent<Text>();
            dropdown.options.AddRange(new[] { new Dropdown.OptionData("Select"), new Dropdown.OptionData("Chile") });
            dropdown.onValueChanged.AddListener(i => log.Add("chose " + i));

            PlayerHooks.Commands["type"](field.gameObject, new[] { "ana" });
            Assert.That(PlayerHooks.Commands["choose"](dropdown.gameObject, new[] { "chile" }), Is.EqualTo("chose 1 \"Chile\" in Country"));
            dropdown.value = 1;
            Assert.That(log, Is.EqualTo(new[] { "changed ana", "end ana", "chose 1" }));
            Assert.That(dropdown.captionText.text, Is.EqualTo("Chile"));
        }

        [Test]
        public void AnInstantiatedButtonCallsItsOwnCopyOfTheWiredComponent()
        {
            var template = new GameObject("Row");
            template.SetActive(false);
            var panel = template.AddComponent<Panel>();
            var button = new GameObject("Buy").AddComponent<Button>();
            button.transform.SetParent(template.transform);
            button.onClick.AddListener(panel.Pressed);
            var copy = Object.Instantiate(template);
            copy.SetActive(true);
            PlayerHooks.Commands["click"](copy.transform.Find("Buy").gameObject, new string[0]);
            Assert.That((copy.GetComponent<Panel>().presses, panel.presses), Is.EqualTo((1, 0)));
        }
    }
}
