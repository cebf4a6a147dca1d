// What the game's scene and prefab files hold, built in code. The builders of each scene and prefab are
// methods of this partial class ([SceneBuilder]/[PrefabBuilder]); these helpers create objects and set the
// serialized fields the scripts read, as the inspector would.
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.StandIn;
using UnityEngine.UI;

public static partial class SceneParts
{
    // A GameObject under parent (local position zero), with the given components added in order.
    public static GameObject Go(string name, Transform parent = null, params Type[] components)
    {
        var go = new GameObject(name);
        if (parent != null)
        {
            // false keeps the local values, so the child sits at local zero instead of keeping a
            // world position.
            go.transform.SetParent(parent, false);
        }
        foreach (var type in components)
        {
            go.AddComponent(type);
        }
        return go;
    }

    // Sets a field or property, public or private (an inspector field), on the object or its base classes.
    public static T Set<T>(T target, string member, object value)
    {
        // Base classes are walked one at a time with DeclaredOnly, because GetField on a subclass
        // does not return a base class's private fields. At each level a field wins over a
        // property of the same name.
        for (var type = target.GetType(); type != null; type = type.BaseType)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            var field = type.GetField(member, flags);
            if (field != null)
            {
                field.SetValue(target, value);
                return target;
            }
            var property = type.GetProperty(member, flags);
            // A property without a setter is skipped, and the search goes on to the base class.
            if (property != null && property.CanWrite)
            {
                property.SetValue(target, value);
                return target;
            }
        }
        // A renamed serialized member makes the build fail here instead of leaving the member
        // unset.
        throw new MissingMemberException(target.GetType().Name, member);
    }

    // The scene's "Main Camera" (tag MainCamera) with its GameCamera and a CameraTransitionBase child per transition id.
    public static GameObject MainCamera(params string[] transitionIds)
    {
        var camera = Go("Main Camera", null, typeof(Camera), typeof(TelneRen.Gameplay.GameCamera));
        camera.tag = "MainCamera";
        foreach (var id in transitionIds)
        {
            Go(id, camera.transform).AddComponent<TelneRen.Gameplay.CameraTransitionBase>().id = id;
        }
        return camera;
    }

    // A screen-space canvas (1280x720) as a scene root.
    public static Canvas Canvas(string name)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.AddComponent<CanvasScaler>();
        go.AddComponent<GraphicRaycaster>();
        return go.AddComponent<Canvas>();
    }

    // A UI element: centre at (x, y) pixels from its parent's centre, w x h pixels.
    public static RectTransform Ui(string name, Transform parent, float x = 0f, float y = 0f, float w = 100f, float h = 100f)
    {
        var go = new GameObject(name, typeof(RectTransform));
        var rt = (RectTransform)go.transform;
        rt.SetParent(parent, false);
        rt.sizeDelta = new Vector2(w, h);
        // A new RectTransform anchors at its parent's centre, so sizeDelta is the size and
        // anchoredPosition is the offset from that centre.
        rt.anchoredPosition = new Vector2(x, y);
        return rt;
    }

    // A full-size panel (stretched over its parent) with a CanvasGroup, for PanelBase screens.
    public static RectTransform Panel(string name, Transform parent)
    {
        var rt = Ui(name, parent, 0f, 0f, 1280f, 720f);
        rt.gameObject.AddComponent<CanvasGroup>();
        return rt;
    }

    // A panel that starts hidden: faded out, not taking input.
    public static CanvasGroup Hidden(CanvasGroup group)
    {
        group.alpha = 0f;
        group.interactable = false;
        // Without raycast blocking, clicks pass through the invisible panel to whatever lies
        // beneath it.
        group.blocksRaycasts = false;
        return group;
    }

    // A full-size panel with its component T, hidden until shown.
    public static T HiddenPanel<T>(string name, Transform parent) where T : Component
    {
        var panel = Panel(name, parent);
        Hidden(panel.GetComponent<CanvasGroup>());
        return panel.gameObject.AddComponent<T>();
    }

    // A skeleton asset with the animations (name, seconds) a Spine character has.
    public static Spine.Unity.SkeletonDataAsset SkeletonData(string name, params (string name, float seconds)[] animations)
    {
        var data = ScriptableObject.CreateInstance<Spine.Unity.SkeletonDataAsset>();
        data.name = name;
        foreach (var animation in animations)
        {
            data.animations.Add(new Spine.Animation(animation.name, animation.seconds));
        }
        return data;
    }

    // Adds a `show` describer once, however often the scene that needs it is built.
    public static void Describe(Func<GameObject, string> describer)
    {
        // Matching is by method rather than by delegate, since each build makes a new delegate for
        // the same method.
        if (!PlayerHooks.Describers.Exists(d => d.Method == describer.Method))
        {
            PlayerHooks.Describers.Add(describer);
        }
    }

    public static Image Image(string name, Transform parent, float x = 0f, float y = 0f, float w = 100f, float h = 100f, string sprite = null)
    {
        var image = Ui(name, parent, x, y, w, h).gameObject.AddComponent<Image>();
        if (sprite != null)
        {
            // Without a sprite the image draws a plain rectangle in its colour.
            image.sprite = Resources.Load<Sprite>(sprite);
        }
        return image;
    }

    public static Text Label(string name, Transform parent, string text = "", float x = 0f, float y = 0f, float w = 300f, float h = 40f)
    {
        var label = Ui(name, parent, x, y, w, h).gameObject.AddComponent<Text>();
        label.text = text;
        // Labels never take clicks, so a label on a button leaves them to the button's image.
        label.raycastTarget = false;
        return label;
    }

    public static Button Button(string name, Transform parent, string text = null, UnityAction onClick = null, float x = 0f, float y = 0f, float w = 200f, float h = 60f)
    {
        var rt = Ui(name, parent, x, y, w, h);
        rt.gameObject.AddComponent<Image>();
        var button = rt.gameObject.AddComponent<Button>();
        if (text != null)
        {
            Label("Text", rt, text, 0f, 0f, w, h);
        }
        if (onClick != null)
        {
            button.onClick.AddListener(onClick);
        }
        return button;
    }

    public static InputField Input(string name, Transform parent, float x = 0f, float y = 0f, float w = 300f, float h = 50f)
    {
        var rt = Ui(name, parent, x, y, w, h);
        rt.gameObject.AddComponent<Image>();
        return rt.gameObject.AddComponent<InputField>();
    }

    public static Toggle Toggle(string name, Transform parent, ToggleGroup group = null, bool on = false, float x = 0f, float y = 0f)
    {
        var rt = Ui(name, parent, x, y, 60f, 60f);
        rt.gameObject.AddComponent<Image>();
        var toggle = rt.gameObject.AddComponent<Toggle>();
        toggle.isOn = on;
        toggle.group = group;
        return toggle;
    }

    public static Dropdown Dropdown(string name, Transform parent, float x = 0f, float y = 0f, float w = 300f, float h = 50f)
    {
        var rt = Ui(name, parent, x, y, w, h);
        rt.gameObject.AddComponent<Image>();
        var dropdown = rt.gameObject.AddComponent<Dropdown>();
        dropdown.captionText = Label("Label", rt, "", 0f, 0f, w, h);
        return dropdown;
    }
}
