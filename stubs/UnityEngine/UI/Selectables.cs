// Stand-in for the Unity engine (UnityEngine.UI): Selectable, Button, Toggle, ToggleGroup, InputField, Dropdown and Slider.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;

        // Interactable itself and under no CanvasGroup that is not.
        public virtual bool IsInteractable()
        {
            if (!interactable) return false;
            for (var t = transform; t != null; t = t.parent)
                foreach (var g in t.GetComponents<CanvasGroup>()) if (g.enabled && !g.interactable) return false;
            return true;
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable()) onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        public ToggleGroup group;
        bool on;

        // In an active group that does not allow switching off, the last toggle on stays on; one turned on turns the others off.
        public bool isOn
        {
            get => on;
            set
            {
                if (on == value) return;
                bool grouped = group != null && group.isActiveAndEnabled;
                if (!value && grouped && !group.allowSwitchOff && !group.ActiveToggles().Any(t => t != this)) return;
                on = value;
                if (value && grouped) foreach (var t in group.ActiveToggles().Where(t => t != this).ToArray()) t.isOn = false;
                onValueChanged.Invoke(on);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable()) isOn = !isOn;
        }
    }

    // Its toggles are the active, enabled Toggles whose group is this one (Unity registers them on enable).
    public class ToggleGroup : UIBehaviour
    {
        public bool allowSwitchOff;

        IEnumerable<Toggle> Toggles() => FindObjectsOfType<Toggle>().Where(t => t.group == this && t.isActiveAndEnabled);
        public IEnumerable<Toggle> ActiveToggles() => Toggles().Where(t => t.isOn);
    }

    public class InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string> { }
        public class SubmitEvent : UnityEvent<string> { }
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        string value = "";

        // Setting the text raises onValueChanged when it changes, as in Unity.
        public string text
        {
            get => value;
            set { var v = value ?? ""; if (this.value == v) return; this.value = v; onValueChanged.Invoke(v); }
        }

        // What a player's typing does: the text, then onValueChanged and onEndEdit.
        internal void Type(string v)
        {
            value = v ?? "";
            onValueChanged.Invoke(value);
            onEndEdit.Invoke(value);
        }
    }

    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public string text;
            public Sprite image;
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public OptionData(string text, Sprite image) { this.text = text; this.image = image; }
        }
        public class DropdownEvent : UnityEvent<int> { }

        public List<OptionData> options = new List<OptionData>();
        public DropdownEvent onValueChanged = new DropdownEvent();
        public Text captionText;
        int index;

        // Clamped to the options; a change shows the option and raises onValueChanged. Without options it stays put.
        public int value
        {
            get => index;
            set
            {
                if (options.Count == 0) return;
                var v = Mathf.Clamp(value, 0, options.Count - 1);
                if (v == index) return;
                index = v;
                RefreshShownValue();
                onValueChanged.Invoke(index);
            }
        }

        public void ClearOptions() { options.Clear(); index = 0; RefreshShownValue(); }

        public void RefreshShownValue()
        {
            if (captionText != null) captionText.text = index < options.Count ? options[index].text ?? "" : "";
        }
    }

    public class Slider : Selectable
    {
        public float minValue = 0f, maxValue = 1f;
        float current;
        public float value { get => current; set => current = Mathf.Clamp(value, minValue, maxValue); }
    }
}
