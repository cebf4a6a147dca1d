// The prefabs the account flow loads from Resources (popup, loading screen, music) or holds in the
// inspector (the emoji picker's button), and the parts the account scenes share.
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.StandIn;
using UnityEngine.UI;

public static partial class SceneParts
{
    // PopupManager's alert and dialogue: hidden until shown; the success and fail buttons run their PopupButton action.
    [PrefabBuilder("UI/PopupScreen")]
    public static GameObject PopupScreen()
    {
        var canvas = Canvas("PopupScreen");
        var popup = canvas.gameObject.AddComponent<PopupPanel>();
        // The canvas group starts hidden, so loading the prefab shows nothing until PopupPanel
        // shows it.
        Hidden(canvas.gameObject.AddComponent<CanvasGroup>());
        popup.canvas = canvas;
        popup.backgroundImage = Image("Background", canvas.transform, 0f, 0f, 1280f, 720f);
        popup.popupHolder = Image("Popup", canvas.transform, 0f, 0f, 700f, 400f).gameObject;
        popup.popupText = Label("Text", popup.popupHolder.transform, "", 0f, 60f, 600f, 200f);
        popup.successButton = PopupButton("SuccessButton", popup.popupHolder.transform, "Aceptar", 150f);
        popup.failButton = PopupButton("FailButton", popup.popupHolder.transform, "Cancelar", -150f);
        return canvas.gameObject;
    }

    /// <summary>
    /// The click is bound only after the PopupButton component exists, because ExecuteClickAction
    /// belongs to it; the Button itself is built with no action.
    /// </summary>
    static PopupButton PopupButton(string name, Transform parent, string text, float x)
    {
        // Both buttons sit on one row at y -130 under the text; success goes at x 150 and fail at
        // x -150.
        var button = Button(name, parent, text, null, x, -130f);
        var popupButton = button.gameObject.AddComponent<PopupButton>();
        button.onClick.AddListener(popupButton.ExecuteClickAction);
        return popupButton;
    }

    // LoadingManager's screen: a fade, the load's slider and an animated image; hidden until a load.
    [PrefabBuilder("UI/LoadingScreen")]
    public static GameObject LoadingScreen()
    {
        var canvas = Canvas("LoadingScreen");
        var loading = canvas.gameObject.AddComponent<LoadingPanel>();
        Hidden(canvas.gameObject.AddComponent<CanvasGroup>());
        loading.loadingSlider = Ui("LoadingSlider", canvas.transform, 0f, -250f, 800f, 30f).gameObject.AddComponent<Slider>();
        loading.textHolder = Label("Loading", canvas.transform, "Cargando...", 0f, -200f).gameObject;
        loading.loadingAnimationImage = Image("LoadingAnimation", canvas.transform, 0f, 0f, 200f, 200f);
        loading.loadingAnimSpriteList = new System.Collections.Generic.List<Sprite>();
        // Frames 1 to 4 inclusive: "UI/Loading/Frame1" through "Frame4". Resources.Load returns
        // null for a missing asset, so a missing frame adds a null entry to the list.
        for (int i = 1; i <= 4; i++)
        {
            loading.loadingAnimSpriteList.Add(Resources.Load<Sprite>("UI/Loading/Frame" + i));
        }
        // At 0.1 s a frame, the four frames take 0.4 s.
        loading.loadingAnimFrameDuration = 0.1f;
        return canvas.gameObject;
    }

    // MusicManager: music clips in EMusic order, the tiles and bed of the levels' tiled music, three sources.
    [PrefabBuilder("Prefabs/MusicManager")]
    public static GameObject MusicManager()
    {
        var go = Go("MusicManager");
        var music = go.AddComponent<MusicManager>();
        // The strings are MusicManager field names, so renaming a field there needs the same
        // change here.
        Set(music, "audioMixer", Resources.Load<AudioMixer>("Audio/MainMixer"));
        // Element i must be the clip for EMusic value i, so a new EMusic value needs its clip at
        // the same index.
        Set(music, "musicClips", new[] { Clip("IntroMusic"), Clip("HomeMusic"), Clip("BattleMusic") });
        Set(music, "musicTiles", new[] { Clip("Tile1"), Clip("Tile2"), Clip("Tile3") });
        Set(music, "tiledMusicBed", Clip("TiledBed"));
        // Each of the three sources gets its own child, so the music, the tiles and the bed each
        // play through a separate AudioSource.
        Set(music, "musicAudioSource", Go("Music", go.transform, typeof(AudioSource)).GetComponent<AudioSource>());
        Set(music, "tiledMusicAudioSource", Go("TiledMusic", go.transform, typeof(AudioSource)).GetComponent<AudioSource>());
        Set(music, "tiledMusicBedAudioSource", Go("TiledMusicBed", go.transform, typeof(AudioSource)).GetComponent<AudioSource>());
        return go;
    }

    static AudioClip Clip(string name)
    {
        return Resources.Load<AudioClip>("Audio/Music/" + name);
    }

    // One token of the emoji picker: its click hands the id and sprite to the picker above it.
    [PrefabBuilder("Prefabs/EmojiButton")]
    public static GameObject EmojiButton()
    {
        var button = Button("EmojiButton", null, null, null, 0f, 0f, 80f, 80f);
        // The listener is added after the component because OnClicked is one of its methods.
        var emoji = button.gameObject.AddComponent<EmojiButton>();
        button.onClick.AddListener(emoji.OnClicked);
        return button.gameObject;
    }

    // A TokenEmojiSelection picker (closed): one button per token, made when it first opens.
    static TokenEmojiSelection EmojiPicker(Transform parent)
    {
        var picker = Ui("EmojiPicker", parent, 0f, 0f, 1000f, 500f).gameObject.AddComponent<TokenEmojiSelection>();
        // A default Image is a raycast target, so the open picker takes clicks across its 1000×500
        // area.
        picker.gameObject.AddComponent<Image>();
        // This loads the EmojiButton component from the prefab built by EmojiButton() above, which
        // is why that prefab's root carries one.
        picker.emojiButtonPrefab = Resources.Load<EmojiButton>("Prefabs/EmojiButton");
        picker.buttonsRoot = Ui("Buttons", picker.transform, 0f, 0f, 1000f, 500f);
        // Deactivated last, after every field is set, so the picker starts closed.
        picker.gameObject.SetActive(false);
        return picker;
    }

    /// <summary>
    /// This only appends to the existing options. RefreshShownValue updates the caption to the
    /// current value, and with no options the loop adds nothing.
    /// </summary>
    static Dropdown Options(Dropdown dropdown, params string[] options)
    {
        foreach (var option in options)
        {
            dropdown.options.Add(new Dropdown.OptionData(option));
        }
        dropdown.RefreshShownValue();
        return dropdown;
    }

    /// <summary>
    /// Returns the same object so the call can wrap a constructor expression.
    /// </summary>
    static GameObject Inactive(GameObject go)
    {
        go.SetActive(false);
        return go;
    }
}
