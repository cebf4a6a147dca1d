// The painting and UI part of the persistent UI (its canvas's camera setter, pause hub with its bottom bar,
// credits, the drawing screen with its gallery and the freestyle desk, the closet, a fade-in hidden after 0.5 s) and the
// gallery frame prefab the gallery pools.
using System.Collections.Generic;
using Spine.Unity;
using TelneRen.Gameplay;
using TelneRen.Pooling;
using TelneRen.UI;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

public static partial class SceneParts
{
    /// <summary>
    /// The same path names the Resources asset the gallery loads as its frame source and the prefab
    /// GalleryFrame builds, so the two match only through this constant.
    /// </summary>
    const string GalleryFramePath = "Prefabs/Drawing/DrawingCanvas";

    // The avatar features in the order of SaveStateManager.CustomizationFeatures, with their variation prices.
    static readonly string[] ClosetFeatures = { "Accesorio", "Cabello", "Camiseta", "Pantalones", "Zapato", "Ajolote", "Piel" };
    /// <summary>
    /// One entry per variation page, so every feature gets four pages, and a price of 0 gives that
    /// page no price label. The count also sizes the scroll content: 4 prices make it 120 × 4 = 480
    /// wide.
    /// </summary>
    static readonly int[] ClosetPrices = { 0, 0, 20, 40 };

    /// <summary>
    /// The pause hub looks up a TopBarPanel among the canvas's children, so that bar has to be
    /// under the canvas before this runs. The fade panel is created last, which makes it the last
    /// sibling, and Unity UI draws it over every earlier sibling.
    /// </summary>
    static partial void AddPaintPanels(Transform canvas)
    {
        canvas.gameObject.AddComponent<PersisnstanUICameraSetter>();
        var pause = PauseHub(canvas);
        Credits(canvas);
        Closet(canvas);
        DrawingScreen(canvas);
        // As first sibling, the pause hub draws beneath all of the canvas's other children.
        pause.transform.SetAsFirstSibling();
        var fade = Panel("FadePanel", canvas);
        Image("Black", fade, 0f, 0f, 1280f, 720f).color = Color.black;
        fade.gameObject.AddComponent<PanelBase>();
        fade.gameObject.AddComponent<HidePanelByTime>();
    }

    // Hidden above the screen until the top bar's pause button slides it down; its buttons raise the panels' events.
    static PausePanel PauseHub(Transform canvas)
    {
        var rt = Panel("PausePanel", canvas);
        // y = 720 is one full layout height, which puts the panel's centre a screen above the
        // canvas centre.
        rt.anchoredPosition = new Vector2(0f, 720f);
        var pause = rt.gameObject.AddComponent<PausePanel>();
        Image("Background", rt, 0f, 0f, 1280f, 720f, "Sprites/UI/PauseBackground");
        var banner = Image("PauseBanner", rt, 0f, 260f, 600f, 110f, "Sprites/UI/Banner").gameObject.AddComponent<Banner>();
        banner.bannerOutline = Image("Outline", banner.transform, 0f, 0f, 620f, 130f, "Sprites/UI/BannerOutline");
        banner.bannerGlow = Image("Glow", banner.transform, 0f, 0f, 640f, 150f, "Sprites/UI/BannerGlow");
        banner.bannerText = Label("Text", banner.transform, "Pausa", 0f, 0f, 560f, 90f);

        // Passing true lets the search also find the bar on an inactive object. If none is found,
        // the Resume button is given null instead of DeactivatePause.
        var topBar = canvas.GetComponentInChildren<TopBarPanel>(true);
        Button("ResumeButton", rt, "Continuar", topBar != null ? topBar.DeactivatePause : null, 0f, 150f, 300f, 70f);
        Button("PauseBestiaryButton", rt, "Bestiario", pause.ActivateBestiary, -300f, 40f);
        Button("PauseMixerButton", rt, "MojiMix", pause.ActivateMixer, 0f, 40f);
        Button("PauseDrawingButton", rt, "Dibujar", pause.ActivateDrawing, 300f, 40f);
        Button("PauseClosetButton", rt, "Armario", pause.ActivateCloset, -300f, -60f);
        Button("PauseInfoButton", rt, "Info", pause.ShowInfoPanel, 0f, -60f);
        Button("PauseSettingsButton", rt, "Ajustes", pause.ShowSettingsPanel, 300f, -60f);
        // The button is built with no action. Its OpenCredits component lives on the button itself
        // and is wired to the click on the next line.
        var credits = Button("CreditsButton", rt, "Créditos", null, -150f, -160f);
        credits.onClick.AddListener(credits.gameObject.AddComponent<OpenCredits>().OpenCreditsPanel);
        Button("MainMenuButton", rt, "Menú principal", pause.LoadMainMenu, 150f, -160f);

        // Centred at y = −310 with height 100, the bar spans −360 to −260, so it sits on the
        // bottom edge of the 720-high hub.
        var bar = Ui("BottomBarPanel", rt, 0f, -310f, 1280f, 100f).gameObject.AddComponent<BottomBarPanel>();
        bar.soundToggle = Toggle("MuteToggle", bar.transform, null, false, 560f, 0f);
        Label("Label", bar.soundToggle.transform, "Silencio", -130f, 0f, 200f, 40f);
        // This overload passes the toggle itself, not its bool, to ToggleMute.
        bar.soundToggle.onValueChanged.AddListener(bar.ToggleMute, bar.soundToggle);
        return pause;
    }

    // Found by name by OpenCredits; faded out until shown.
    static void Credits(Transform canvas)
    {
        var credits = HiddenPanel<PanelBase>("CreditsPanel", canvas);
        var rt = credits.transform;
        Image("Background", rt, 0f, 0f, 1280f, 720f, "Sprites/UI/CreditsBackground");
        Label("Title", rt, "Créditos", 0f, 280f, 600f, 80f);
        Label("Names", rt, "Gallanix", 0f, 40f, 900f, 360f);
        // The close button calls Hide with true, the same call the closet and the freestyle desk
        // use on their close buttons.
        Button("CloseCreditsButton", rt, "Cerrar", null, 560f, 310f, 120f, 70f).onClick.AddListener<bool>(credits.Hide, true);
    }

    // The closet, hidden above the screen: the avatar and, per feature, its variations as pages with previous/next and prices.
    static void Closet(Transform canvas)
    {
        var rt = Panel("ClosetPanel", canvas);
        rt.anchoredPosition = new Vector2(0f, 720f);
        var closet = rt.gameObject.AddComponent<ClosetPanel>();
        Image("Background", rt, 0f, 0f, 1280f, 720f, "Sprites/Closet/Background");
        Button("CloseClosetButton", rt, "Cerrar", null, 560f, 310f, 120f, 70f).onClick.AddListener<bool>(closet.Hide, true);

        var customization = Ui("Customization Panel", rt, 0f, 0f, 1280f, 720f).gameObject.AddComponent<CustomizationPanel>();
        customization.avatar = Image("Avatar", customization.transform, -380f, -20f, 300f, 500f, "Sprites/Closet/Avatar").gameObject.AddComponent<SpineAvatar>();
        customization.avatarElements = new List<AvatarElement>();
        for (int i = 0; i < ClosetFeatures.Length; i++)
        {
            // Rows stack 80 apart from y = 240 downward, so the seventh feature, i = 6, lands at
            // 240 − 480 = −240.
            var element = Ui(ClosetFeatures[i], customization.transform, 220f, 240f - i * 80f, 600f, 70f).gameObject.AddComponent<AvatarElement>();
            Label("Name", element.transform, ClosetFeatures[i], -210f, 0f, 160f, 60f);
            // The scroll window is one page (120) wide, and RectMask2D clips the content's other
            // pages.
            var scroll = Ui("Scroll", element.transform, 0f, 0f, 120f, 70f).gameObject.AddComponent<ScrollRect>();
            scroll.gameObject.AddComponent<ScrollSnapRect>();
            scroll.gameObject.AddComponent<RectMask2D>();
            scroll.content = Ui("Content", scroll.transform, 0f, 0f, 120f * ClosetPrices.Length, 70f);
            element.elementVariations = new List<AvatarElement.ElementVariation>();
            for (int v = 0; v < ClosetPrices.Length; v++)
            {
                // Page v sits at 120v − 60(n − 1). With n = 4 that gives −180, −60, 60 and 180,
                // which centres the pages in the 480-wide content. Sprites are named by feature
                // and 1-based index, such as "Sprites/Closet/Cabello2".
                var page = Image("Variation" + (v + 1), scroll.content, 120f * v - 60f * (ClosetPrices.Length - 1), 0f, 110f, 70f, "Sprites/Closet/" + ClosetFeatures[i] + (v + 1));
                // Variations are added in page order, so elementVariations[v] matches page v. Free
                // variations get a null priceText, and priced ones get an empty label under the
                // page.
                element.elementVariations.Add(new AvatarElement.ElementVariation { price = ClosetPrices[v], priceText = ClosetPrices[v] > 0 ? Label("Price", page.transform, "", 0f, -25f, 100f, 24f) : null });
            }
            // Position 0 shows the leftmost page, variation 1, first.
            scroll.horizontalNormalizedPosition = 0f;
            Button("PreviousButton", element.transform, "<", element.PreviousVariation, -100f, 0f, 60f, 60f);
            Button("NextButton", element.transform, ">", element.NextVariation, 100f, 0f, 60f, 60f);
            // avatarElements ends up in ClosetFeatures order, so reordering that array reorders
            // the rows and this list together.
            customization.avatarElements.Add(element);
        }
    }

    // Drawing: the level drawing screen on its own canvas (on when the others are off) with its camera, the pad and its
    // buttons, the gallery and the freestyle desk; off 0.1 s after start (Drawing.Start).
    static void DrawingScreen(Transform canvas)
    {
        // The container gets its own Canvas and GraphicRaycaster, so the drawing screen renders
        // and takes input apart from the persistent canvas it hangs under.
        var drawing = Ui("Drawing", canvas, 0f, 0f, 1280f, 720f).gameObject.AddComponent<Drawing>();
        var container = Ui("DrawingContainer", drawing.transform, 0f, 0f, 1280f, 720f);
        drawing.drawingContainer = container.gameObject;
        drawing.drawingCanvas = container.gameObject.AddComponent<Canvas>();
        container.gameObject.AddComponent<GraphicRaycaster>();
        // "DRAWING" is the same transition id the main menu scene gives its main camera.
        drawing.drawingCamera = TransitionCamera("DrawingCamera", container, "DRAWING");
        Image("Background", container, 0f, 0f, 1280f, 720f, "Sprites/Drawing/Background");

        var section = Ui("DrawingSection", container, 0f, 0f, 1280f, 720f);
        drawing.drawingSection = section.gameObject;
        var padRect = Ui("DrawPad", section, 0f, -20f, 800f, 600f);
        padRect.gameObject.AddComponent<RawImage>();
        var pad = drawing.drawPad = padRect.gameObject.AddComponent<EP_DrawPadRT>();
        drawing.sizeSelectionSpriteList = new List<GameObject>();
        // The count comes from pad.brushSizes as it stands right after AddComponent, and an empty
        // list makes no size buttons. Buttons step 110 down from y = 150, and the dot grows 20 per
        // step: index 0 gets a 20-unit dot, index 2 a 60-unit one.
        for (int i = 0; i < pad.brushSizes.Count; i++)
        {
            var size = Button("Size" + i, section, null, null, -520f, 150f - i * 110f, 90f, 90f);
            Image("Dot", size.transform, 0f, 0f, 20f + 20f * i, 20f + 20f * i, "Sprites/Drawing/Dot").raycastTarget = false;
            var selected = Image("Selected", size.transform, 0f, 0f, 100f, 100f, "Sprites/Drawing/Selected");
            selected.raycastTarget = false;
            drawing.sizeSelectionSpriteList.Add(selected.gameObject);
            // Each click runs Drawing.OnClickSize and then the pad's OnClickSize, both with the
            // button's index, in the order they were added.
            size.onClick.AddListener(drawing.OnClickSize, i);
            size.onClick.AddListener(pad.OnClickSize, i);
        }
        // If the "Paint/ColorList" TextAsset is missing, Resources.Load returns null and reading
        // .text throws.
        var palette = JsonUtility.FromJson<ColorList>(Resources.Load<TextAsset>("Paint/ColorList").text).Colors;
        for (int i = 0; i < palette.Count; i++)
        {
            // Swatches fill two columns 80 apart, row by row. For example, i = 3 gives x = 500 +
            // 80 = 580 and y = 220 − 80 = 140.
            var swatch = Button("Color" + i, section, null, null, 500f + 80f * (i % 2), 220f - 80f * (i / 2), 70f, 70f);
            swatch.GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/Drawing/Swatch");
            swatch.GetComponent<Image>().color = palette[i];
            swatch.onClick.AddListener(pad.OnClickColor, swatch.gameObject);
            // Only the first swatch is kept as the starting colour, and an empty palette leaves
            // startingColor unset.
            drawing.startingColor = i == 0 ? swatch.gameObject : drawing.startingColor;
        }
        var pen = Button("PenButton", section, "Lápiz", null, -150f, 320f, 140f, 60f);
        var eraser = Button("EraserButton", section, "Goma", null, 10f, 320f, 140f, 60f);
        pad.toolButtons = new List<RectTransform> { (RectTransform)pen.transform, (RectTransform)eraser.transform };
        pad.eraserTool = (RectTransform)eraser.transform;
        // Pen and eraser share OnClickPen, each passing its own RectTransform. eraserTool is what
        // sets the eraser's apart, and toolButtons holds both, pen first.
        pen.onClick.AddListener(pad.OnClickPen, (RectTransform)pen.transform);
        eraser.onClick.AddListener(pad.OnClickPen, (RectTransform)eraser.transform);
        drawing.startingTool = (RectTransform)pen.transform;
        drawing.startintSize = 1;
        Button("SaveButton", section, "Guardar", drawing.SaveDrawing, 470f, -300f, 160f, 60f);
        Button("GalleryButton", section, "Galería", drawing.OpenGallery, -470f, -300f, 160f, 60f);
        Button("CloseDrawingButton", section, "X", drawing.ShowClosePopup, 590f, 320f, 80f, 60f);

        // The gallery and then the desk are added after the drawing section, so in the container
        // the desk draws over the gallery and both draw over the pad.
        Gallery(drawing, container);
        var desk = FreestyleDesk(container);
        Button("FreestyleButton", section, "Mesa libre", null, -470f, -220f, 160f, 60f).onClick.AddListener<bool>(desk.Show, true);
    }

    // A camera with a GameCamera and one transition of the given id (its material's "_Cutoff" covers the screen).
    static GameCamera TransitionCamera(string name, Transform parent, string transitionId)
    {
        var go = Go(name, parent, typeof(Camera));
        var camera = go.AddComponent<GameCamera>();
        // Every call builds a new Material from the "Transition/Cutoff" shader, so each transition
        // camera has its own material.
        var transition = Go("Transition", go.transform).AddComponent<CameraTransitionBase>();
        transition.id = transitionId;
        transition.transitionMaterial = new Material(Shader.Find("Transition/Cutoff"));
        return camera;
    }

    // The gallery: my paintings on the easel (5 frames) or random ones in a vertical scroll (15), in pooled frames.
    static void Gallery(Drawing drawing, Transform container)
    {
        var section = Ui("GallerySection", container, 0f, 0f, 1280f, 720f);
        drawing.gallerySection = section.gameObject;
        var gallery = drawing.galleryPanel = section.gameObject.AddComponent<GalleryPanel>();
        gallery.caballete = Image("Easel", section, 0f, -40f, 900f, 600f, "Sprites/Drawing/Easel").gameObject;
        gallery.scrollRect = Ui("Scroll", section, 0f, -40f, 900f, 560f).gameObject.AddComponent<ScrollRect>();
        // The same Frames object serves as the scroll's content and as drawingsHolder, and its
        // GridLayoutGroup lays out whatever is placed there.
        gallery.scrollRect.content = Ui("Frames", gallery.scrollRect.transform, 0f, 0f, 900f, 560f);
        gallery.scrollRect.content.gameObject.AddComponent<GridLayoutGroup>();
        gallery.drawingsHolder = gallery.scrollRect.content.gameObject;
        gallery.drawingCanvasObj = Resources.Load<PooledObject>(GalleryFramePath);
        gallery.playerGalleryButton = Button("MyPaintingsButton", section, "Mis dibujos", gallery.LoadPlayerGallery, -200f, 300f, 220f, 60f);
        gallery.generalGalleryButton = Button("AllPaintingsButton", section, "Todos", gallery.LoadRandomGallery, 60f, 300f, 220f, 60f);
        Button("BackToPadButton", section, "Dibujar", drawing.CloseGallery, -500f, 300f, 160f, 60f);
        // The pad's X goes through ShowClosePopup, but the gallery's X calls HideDrawingScreen
        // directly.
        Button("CloseGalleryButton", section, "X", drawing.HideDrawingScreen, 590f, 320f, 80f, 60f);
        // The gallery section starts inactive, so the drawing screen shows the pad section first.
        section.gameObject.SetActive(false);
    }

    // One frame of the gallery: the painting's image inside.
    [PrefabBuilder(GalleryFramePath)]
    public static GameObject GalleryFrame()
    {
        // The frame is built with no parent, so it is its own root object.
        var frame = Image("DrawingCanvas", null, 0f, 0f, 240f, 180f, "Sprites/Drawing/Frame");
        frame.gameObject.AddComponent<PooledObject>().instanceCount = 5;
        // The 220 × 160 picture inside the 240 × 180 frame leaves a 10-unit border on each side.
        frame.gameObject.AddComponent<DrawingCanvas>().image = Image("Picture", frame.transform, 0f, 0f, 220f, 160f);
        return frame.gameObject;
    }

    // The freestyle desk: faded out over the drawing screen until its button there shows it. Its canvas paints with
    // the brush, size and colour chosen; the brushes and the eraser lie on the desk, raised when in use.
    static PanelBase FreestyleDesk(Transform container)
    {
        // The desk is parented to the drawing container rather than the persistent canvas, so it
        // lives under the drawing screen's own Canvas.
        var desk = HiddenPanel<PanelBase>("FreestyleDesk", container);
        var rt = desk.transform;
        Image("Background", rt, 0f, 0f, 1280f, 720f, "Sprites/Freestyle/Desk");
        var surface = Ui("FreestyleCanvas", rt, 0f, 60f, 800f, 600f);
        surface.gameObject.AddComponent<RawImage>();
        var paint = surface.gameObject.AddComponent<PaintTexture>();
        paint.Brushes = new List<Brush>();
        // The FreestyleManager on the desk root collects the brush buttons, colour buttons and
        // default size button built below. AvailableColorLists is left empty here.
        var manager = rt.gameObject.AddComponent<FreestyleManager>();
        manager.Canvas = paint;
        manager.BrushSelectionButtons = new List<BrushSelectionButton>();
        manager.BrushColorButtons = new List<ColorSelectionButton>();
        manager.AvailableColorLists = new List<ColorList>();

        var tools = Ui("DeskTools", rt, -40f, -300f, 900f, 100f);
        var deskManager = tools.gameObject.AddComponent<DeskManager>();
        deskManager.UsedHeight = 20f;
        deskManager.EraserSelectedHeight = -20f;
        deskManager.DeskElements = new List<GameObject>();
        string[] brushes = { "Pencil", "Marker", "Crayon" };
        for (int i = 0; i < brushes.Length; i++)
        {
            // Brushes are added in loop order, so BrushIndex = i points at this brush in
            // paint.Brushes.
            paint.Brushes.Add(Resources.Load<Brush>("Paint/Brushes/" + brushes[i]));
            // Buttons step 110 right from x = −400 (−400, −290, −180). The eraser at −70 takes the
            // next slot, i = 3.
            var button = Button(brushes[i], tools, null, null, -400f + 110f * i, 0f, 100f, 60f);
            button.GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/Freestyle/" + brushes[i]);
            var brush = button.gameObject.AddComponent<BrushSelectionButton>();
            brush.BrushIndex = i;
            brush.UseCustomColor = true;
            brush.Canvas = paint;
            var element = button.gameObject.AddComponent<DeskElement>();
            element.Manager = deskManager;
            button.onClick.AddListener(brush.OnClick);
            // On each click, brush selection runs before the desk element's action.
            button.onClick.AddListener(element.TriggerAction);
            deskManager.DeskElements.Add(button.gameObject);
            manager.BrushSelectionButtons.Add(brush);
        }
        // The eraser is not in DeskElements; DeskManager reaches it through Eraser instead.
        var eraser = Button("Eraser", tools, null, null, -70f, 0f, 100f, 60f);
        eraser.GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/Freestyle/Eraser");
        var eraserElement = eraser.gameObject.AddComponent<DeskElement>();
        eraserElement.Manager = deskManager;
        deskManager.Eraser = eraser.gameObject;
        eraser.onClick.AddListener(eraserElement.TriggerAction);
        // The eraser's click runs TriggerAction first and then UseEraser on the canvas.
        eraser.onClick.AddListener(paint.UseEraser);

        int[] sizePixels = { 8, 24, 48 };
        var sizes = Ui("BrushSizes", rt, 520f, 60f, 100f, 300f).gameObject.AddComponent<ToggleGroup>();
        for (int i = 0; i < sizePixels.Length; i++)
        {
            // Only the middle toggle (i = 1) starts on, and the same index makes its button the
            // manager's DefaultBrushSizeButton. The toggles sit at y = 100, 0 and −100.
            var toggle = Toggle("BrushSize" + i, sizes.transform, sizes, i == 1, 0f, 100f - 100f * i);
            var size = toggle.gameObject.AddComponent<BrushSizeSelectionButton>();
            // Each size is square, using 8, 24 or 48 for both width and height.
            size.Width = size.Height = sizePixels[i];
            size.Canvas = paint;
            toggle.onValueChanged.AddVoidListener(size.OnClick);
            manager.DefaultBrushSizeButton = i == 1 ? size : manager.DefaultBrushSizeButton;
        }

        var current = Image("CurrentColor", rt, -520f, 250f, 90f, 90f, "Sprites/Freestyle/Paint");
        current.raycastTarget = false;
        var listener = current.gameObject.AddComponent<CanvasColorListener>();
        listener.Canvas = paint;
        listener.Sprite = current;
        // The palette is parsed again from the same asset as the pad's swatches, so the pad and
        // the desk offer the same colours.
        var palette = JsonUtility.FromJson<ColorList>(Resources.Load<TextAsset>("Paint/ColorList").text).Colors;
        for (int i = 0; i < palette.Count; i++)
        {
            // Swatches use two columns 80 apart, like the pad's. For example, i = 2 lands at x =
            // −560, y = 150 − 80 = 70.
            var swatch = Ui("Paint" + i, rt, -560f + 80f * (i % 2), 150f - 80f * (i / 2), 70f, 70f).gameObject;
            swatch.AddComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/Freestyle/Swatch");
            var color = swatch.AddComponent<ColorSelectionButton>();
            color.BrushColor = palette[i];
            color.Canvas = paint;
            color.Desk = deskManager;
            color.colorListener = listener;
            // Swatches are plain UI objects given their own Image and Button rather than made with
            // the Button helper, and a click calls ColorSelectionButton.OnClick.
            swatch.AddComponent<Button>().onClick.AddListener(color.OnClick);
            manager.BrushColorButtons.Add(color);
        }
        Button("CloseDeskButton", rt, "X", null, 590f, 320f, 80f, 60f).onClick.AddListener<bool>(desk.Hide, true);
        return desk;
    }
}
