// The lab's part of the persistent UI (top bar, MojiMix lab with its shelf, slots, trash can, recipe book and
// products drawer, bestiary, info carousel) and the prefabs these panels pool or instantiate.
using System.Collections.Generic;
using Gallanix.BattleSystem;
using Gallanix.LabSystem;
using TelneRen.Pooling;
using TelneRen.UI;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

public static partial class SceneParts
{
    /// <summary>
    /// This prefix is shared by the Resources.Load paths and the PrefabBuilder attribute arguments
    /// below, which keeps each loaded path equal to the path its builder is registered under. It
    /// must stay a const because attribute arguments have to be constant expressions.
    /// </summary>
    const string LabPrefabs = "Prefabs/Lab/";
    /// <summary>
    /// This same product asset is loaded once for the LabPanel and again for the products drawer,
    /// so both components refer to it.
    /// </summary>
    const string PlungerProduct = "Products/PR_09";

    /// <summary>
    /// Each call adds its panel as a later child of the canvas, and Unity UI draws later siblings
    /// over earlier ones. The info carousel therefore covers the bestiary, which covers the lab,
    /// which covers the top bar, and reordering these calls changes which panel overlaps which.
    /// </summary>
    static partial void AddLabPanels(Transform canvas)
    {
        TopBar(canvas);
        MojiMix(canvas);
        Bestiary(canvas);
        Info(canvas);
    }

    // Coins and the mixer, bestiary and pause buttons; collected coins and ingredients fly to its icons (tag "TopBar").
    static void TopBar(Transform canvas)
    {
        // A full-screen 1280 by 720 root holds the bar strip and the buttons. The buttons are
        // parented to this root rather than to the strip, while the coin icon and label sit inside
        // the strip.
        var rt = Ui("TopBarPanel", canvas, 0f, 0f, 1280f, 720f);
        rt.tag = "TopBar";
        var bar = rt.gameObject.AddComponent<TopBarPanel>();
        bar.topBar = Image("TopBar", rt, 0f, 320f, 1280f, 80f).gameObject;
        bar.currencyIcon = Image("CurrencyIcon", bar.topBar.transform, 440f, 0f, 60f, 60f, "Sprites/UI/Coin").gameObject;
        bar.currencyLabel = Label("CurrencyLabel", bar.topBar.transform, "0", 560f, 0f, 160f, 60f);
        bar.monsterButton = Button("TopBarBestiaryButton", rt, "Bestiary", bar.ActivateBestiary, -560f, 320f, 120f, 70f).gameObject;
        bar.mixerButton = Button("TopBarMixerButton", rt, "MojiMix", bar.ActivateMixer, -420f, 320f, 120f, 70f).gameObject;
        bar.mixerIcon = Image("MixerIcon", bar.mixerButton.transform, 0f, 0f, 60f, 60f, "Sprites/UI/Mixer").gameObject;
        bar.pauseButton = Button("TopBarPauseButton", rt, "Pause", bar.ActivatePause, 0f, 320f, 120f, 70f).gameObject;
    }

    // The lab, hidden above the screen until MojiMixPanel.HandleShow slides it down.
    static void MojiMix(Transform canvas)
    {
        var rt = Panel("MojiMixPanel", canvas);
        // Moving the panel up by 720, the full canvas height, puts it just off the top edge of the
        // screen.
        rt.anchoredPosition = new Vector2(0f, 720f);
        var mojiMix = rt.gameObject.AddComponent<MojiMixPanel>();
        Image("Background", rt, 0f, 0f, 1280f, 720f, "Sprites/Lab/Background");
        var close = Button("CloseLabButton", rt, "Close", mojiMix.HandleHide, 580f, 310f, 100f, 70f);
        // RemovePause is registered as a second listener on the same close button, so one click
        // both hides the lab and clears the pause.
        close.onClick.AddListener(mojiMix.RemovePause);

        var lab = Ui("LabPanel", rt, 0f, 0f, 1280f, 720f).gameObject.AddComponent<LabPanel>();
        mojiMix.labPanel = lab;
        lab.flyingIngredientObj = Resources.Load<GameObject>(LabPrefabs + "FlyingIngredient");
        lab.flyingProductObj = Resources.Load<GameObject>(LabPrefabs + "FlyingProduct");
        lab.musicNote = Resources.Load<PooledObject>(LabPrefabs + "MusicalNote");
        // The lab receives the same plunger product asset that the drawer loads in Drawer.
        lab.plungerProductData = Resources.Load<ProductData>(PlungerProduct);
        lab.plungerExchangeRate = 3;

        var shelf = Ui("IngredientsPanel", lab.transform, -400f, -10f, 440f, 440f).gameObject;
        // With raycastTarget off, the shelf art does not catch pointer events that are meant for
        // the ingredient holders drawn over it.
        Image("Shelf", shelf.transform, 0f, 0f, 440f, 440f, "Sprites/Lab/Shelf").raycastTarget = false;
        var grid = Ui("IngredientGrid", shelf.transform, 0f, 0f, 420f, 420f).gameObject.AddComponent<GridLayoutGroup>();
        // In a 420 wide grid, 100 px cells with 5 px spacing fit four per row: 4 × 100 + 3 × 5 =
        // 415, while five would need 520.
        grid.cellSize = new Vector2(100f, 100f);
        grid.spacing = new Vector2(5f, 5f);
        lab.ingredentPanel = shelf.AddComponent<IngredientsPanel>();
        lab.ingredentPanel.ingredientGrid = grid;
        // Loading as PooledObject returns the component on the prefab root, so the prefab built by
        // IngredientHolderPrefab has to keep a PooledObject on its root.
        lab.ingredentPanel.ingredientHolderObj = Resources.Load<PooledObject>(LabPrefabs + "IngredientHolder");

        // The two slots get indices 0 and 1 and sit at x −40 and x 180.
        lab.mixerSlot1 = MixerSlot("MixerSlot1", lab.transform, 0, -40f);
        lab.mixerSlot2 = MixerSlot("MixerSlot2", lab.transform, 1, 180f);
        // This small marker sits at x 70, midway between the slots, since (−40 + 180) / 2 = 70.
        // The Mix and Clear buttons below it use the same x.
        lab.mixLocationTransform = Ui("MixLocation", lab.transform, 70f, -90f, 10f, 10f);
        Button("MixButton", lab.transform, "Mix", lab.MixSlots, 70f, -170f, 160f, 60f);
        // No action is passed to the Button helper. Instead, ClearMixerSlots is added with the
        // overload that also takes the argument true.
        Button("ClearButton", lab.transform, "Clear", null, 70f, -240f, 160f, 50f).onClick.AddListener(lab.ClearMixerSlots, true);

        var canHolder = Ui("TrashcanHolder", lab.transform, 500f, -100f, 140f, 170f);
        // The Trashcan component sits on the can image itself. The lid is a child of that image,
        // so the lid moves with the can.
        lab.trashcan = Image("Trashcan", canHolder, 0f, 0f, 120f, 150f, "Sprites/Lab/Trashcan").gameObject.AddComponent<Trashcan>();
        lab.trashcan.lid = Image("Lid", lab.trashcan.transform, 0f, 80f, 130f, 20f, "Sprites/Lab/TrashcanLid").rectTransform;
        // This point is placed 100 above the can's centre, just over the lid at 80.
        lab.plungerImagePos = Ui("PlungerImagePos", lab.trashcan.transform, 0f, 100f, 10f, 10f);
        lab.trashcanButton = Button("TrashcanButton", canHolder, "Trade", lab.ExchangePlungers, 0f, 120f, 140f, 50f).gameObject;

        lab.productPanel = Drawer(lab.transform);
        // Recipes parents its panel to the MojiMix root, after LabPanel was created, so the recipe
        // book draws over the lab. Its open button is placed on the lab.
        Recipes(rt, lab.transform);
    }

    /// <summary>
    /// Builds one drop slot. The three inner images can show up to three pictures, and the label
    /// shows a count.
    /// </summary>
    static MixerSlot MixerSlot(string name, Transform parent, int index, float x)
    {
        var slotImage = Image(name, parent, x, 70f, 150f, 150f, "Sprites/Lab/MixerSlot");
        var slot = slotImage.gameObject.AddComponent<MixerSlot>();
        slot.mixerSlotIndex = index;
        slot.mainImage = Image("MainImage", slotImage.transform, 0f, 10f, 80f, 80f);
        slot.secondaryImage = Image("SecondaryImage", slotImage.transform, -30f, -20f, 70f, 70f);
        slot.tertiaryImage = Image("TertiaryImage", slotImage.transform, 30f, -20f, 70f, 70f);
        // Switching raycasts off on the inner images leaves the slot's own image, which carries
        // MixerSlot, as the target for pointer events.
        foreach (var image in new[] { slot.mainImage, slot.secondaryImage, slot.tertiaryImage })
        {
            image.raycastTarget = false;
        }
        slot.counterText = Label("Counter", slotImage.transform, "", 0f, -60f, 100f, 30f);
        return slot;
    }

    // The products drawer along the bottom: shown at y 0, hidden down to its decorator strip.
    static ProductPanel Drawer(Transform lab)
    {
        var rt = Ui("ProductPanel", lab, 0f, 0f, 1280f, 220f);
        // Anchoring and pivoting at the bottom centre ties the drawer's lower edge to the lab's
        // lower edge. The position is reset to zero after the anchors change so that the drawer
        // sits exactly there.
        rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0.5f, 0f);
        rt.anchoredPosition = Vector2.zero;
        var drawer = rt.gameObject.AddComponent<ProductPanel>();
        drawer.plungerProductData = Resources.Load<ProductData>(PlungerProduct);
        drawer.productHolderObj = Resources.Load<PooledObject>(LabPrefabs + "PlatformProductHolder");
        Image("DrawerBackground", rt, 0f, -25f, 1280f, 170f, "Sprites/Lab/Drawer");
        drawer.decorator = Image("Decorator", rt, 0f, 85f, 1280f, 50f, "Sprites/Lab/DrawerTop").rectTransform;
        var toggle = Toggle("DrawerToggle", drawer.decorator, null, false, 0f, 0f);
        // The toggle starts off, and onValueChanged passes its new bool state to ToggleHideShow on
        // each change.
        toggle.onValueChanged.AddListener(drawer.ToggleHideShow);
        drawer.panelArrows = Image("PanelArrows", toggle.transform, 0f, 0f, 40f, 40f, "Sprites/UI/Arrow").rectTransform;
        // The field holds the grid's GameObject rather than the GridLayoutGroup component.
        drawer.emojiDisplay = Ui("EmojiDisplay", rt, 200f, -25f, 860f, 160f).gameObject.AddComponent<GridLayoutGroup>().gameObject;
        drawer.platformEmojiDisplay = Ui("PlatformEmojiDisplay", rt, -450f, -25f, 360f, 160f).gameObject.AddComponent<GridLayoutGroup>().gameObject;
        return drawer;
    }

    // The recipe book: a side panel sliding in from the right over a darkened background.
    static void Recipes(Transform mojiMix, Transform lab)
    {
        var rt = Ui("RecipesPanel", mojiMix, 0f, 0f, 1280f, 720f);
        var recipes = rt.gameObject.AddComponent<RecipesPanel>();
        Button("RecipeBookButton", lab, "Recipes", recipes.Show, 500f, 150f, 160f, 60f);
        recipes.background = Image("RecipesBackground", rt, 0f, 0f, 1280f, 720f);
        // A Button is added to the full-screen darkened image, so a tap anywhere outside the side
        // panel also calls Hide.
        recipes.background.gameObject.AddComponent<Button>().onClick.AddListener(recipes.Hide);
        recipes.sidePanel = Image("SidePanel", rt, 0f, 0f, 560f, 720f, "Sprites/Lab/RecipeBook").rectTransform;
        // With anchors and pivot on the right-centre, a zero position sets the 560 wide panel
        // flush against the right edge of the screen.
        recipes.sidePanel.anchorMin = recipes.sidePanel.anchorMax = recipes.sidePanel.pivot = new Vector2(1f, 0.5f);
        recipes.sidePanel.anchoredPosition = Vector2.zero;
        Button("CloseRecipesButton", recipes.sidePanel, "Close", recipes.Hide, -480f, 320f, 100f, 50f);
        recipes.currencyHolder = Ui("CurrencyHolder", recipes.sidePanel, -120f, 320f, 200f, 60f).gameObject;
        Image("CoinIcon", recipes.currencyHolder.transform, -60f, 0f, 50f, 50f, "Sprites/UI/Coin");
        recipes.currencyLabel = Label("CurrencyLabel", recipes.currencyHolder.transform, "0", 40f, 0f, 120f, 50f);
        // The coin display in the book starts inactive.
        recipes.currencyHolder.SetActive(false);
        var scroll = Ui("RecipeScroll", recipes.sidePanel, -280f, -40f, 520f, 600f).gameObject.AddComponent<ScrollRect>();
        // The content rect starts the same size as the scroll view. RecipeHolder rows taken from
        // the pool are placed under it.
        scroll.content = Ui("Content", scroll.transform, 0f, 0f, 520f, 600f);
        recipes.recipeScrollRectContent = scroll.content.gameObject;
        recipes.recipeHolder = Resources.Load<PooledObject>(LabPrefabs + "RecipeHolder");
    }

    // The bestiary book, hidden above the screen: a cover, five page tabs, and the sheet of the chosen monster.
    static void Bestiary(Transform canvas)
    {
        var rt = Panel("BestiaryPanel", canvas);
        rt.anchoredPosition = new Vector2(0f, 720f);
        var book = rt.gameObject.AddComponent<BestiaryPanel>();
        Image("Book", rt, 0f, 0f, 1200f, 700f, "Sprites/Bestiary/Book");
        Button("CloseBestiaryButton", rt, "Close", book.HandleHide, 580f, 310f, 100f, 70f);
        book.monsterButton = Resources.Load<GameObject>(LabPrefabs + "BestiaryMonsterButton");
        book.attackPrefab = Resources.Load<GameObject>(LabPrefabs + "BestiaryAttack");
        // There are five tabs, and the loop below fills exactly these five slots.
        book.levelButtons = new RectTransform[5];
        for (int i = 0; i < 5; i++)
        {
            // The tabs stack downward in 90 px steps, at y 200, 110, 20, −70 and −160.
            var tab = Button("PageButton" + (i + 1), rt, "Page " + (i + 1), null, 0f, 200f - i * 90f, 120f, 80f);
            // The page number is passed as a value when each listener is added, so each tab keeps
            // its own number, from 1 to 5.
            tab.onClick.AddListener(book.ChangePage, i + 1);
            book.levelButtons[i] = (RectTransform)tab.transform;
        }

        var cover = Panel("CoverPanel", rt).gameObject.AddComponent<PanelBase>();
        book.coverPanel = cover;
        Label("Title", cover.transform, "Bestiary", -200f, 200f, 400f, 60f);
        book.usernameLabel = Label("UsernameLabel", cover.transform, "", -200f, 100f, 400f, 60f);
        // The list holds a single image.
        book.tokenEmojiImageList = new List<Image> { Image("TokenEmoji", cover.transform, -200f, -50f, 120f, 120f) };

        var sheetRt = Panel("SheetPanel", rt);
        // The sheet starts fully transparent, while the cover is left at its default look.
        sheetRt.GetComponent<CanvasGroup>().alpha = 0f;
        var sheet = sheetRt.gameObject.AddComponent<PanelBase>();
        book.sheetPanel = sheet;
        // The monster buttons built from BestiaryMonsterButtonPrefab are expected under this grid,
        // and the attack icons under AttackRoot.
        book.monstersRoot = Ui("MonstersRoot", sheet.transform, -420f, 0f, 300f, 560f).gameObject.AddComponent<GridLayoutGroup>().transform;
        book.monsterImage = Image("MonsterImage", sheet.transform, -100f, 120f, 240f, 240f);
        // The Spine holder takes the same position and size as the monster image, so both displays
        // share one spot on the page.
        book.spineHolder = Ui("SpineHolder", sheet.transform, -100f, 120f, 240f, 240f).gameObject;
        book.empathyBadge = Image("EmpathyBadge", sheet.transform, 20f, 220f, 60f, 60f, "Sprites/Bestiary/EmpathyBadge").gameObject;
        book.monsterName = Label("MonsterName", sheet.transform, "", -100f, -30f, 300f, 50f);
        book.attackRoot = Ui("AttackRoot", sheet.transform, -100f, -150f, 300f, 150f).gameObject.AddComponent<GridLayoutGroup>().transform;
        book.likesText = Label("LikesText", sheet.transform, "", 300f, 230f, 460f, 60f);
        // The list starts with the name and likes labels, and the loop appends the three reveal
        // texts, giving five entries.
        book.sheetElements = new List<GameObject> { book.monsterName.gameObject, book.likesText.gameObject };
        var reveals = new[] { "Personality", "Secret", "Strength" };
        var texts = new Text[3];
        var prices = new Text[3];
        book.purchaseButons = new List<GameObject>();
        for (int i = 0; i < 3; i++)
        {
            var reveal = Ui(reveals[i], sheet.transform, 300f, 110f - i * 130f, 460f, 110f);
            texts[i] = Label(reveals[i] + "Text", reveal, "", 0f, 0f, 460f, 110f);
            book.sheetElements.Add(texts[i].gameObject);
            // The buy button has the same 460 by 110 size as its row and is created after the
            // text, so it lies over the text. It passes its row index 0, 1 or 2 to BuyItem in the
            // order Personality, Secret, Strength.
            var buy = Button("Buy" + reveals[i] + "Button", reveal, null, null, 0f, 0f, 460f, 110f);
            buy.onClick.AddListener(book.BuyItem, i);
            prices[i] = Label("Price", buy.transform, "", 0f, 0f, 200f, 50f);
            book.purchaseButons.Add(buy.gameObject);
        }
        // The arrays are indexed in the same order as reveals, so index 0 is Personality, 1 is
        // Secret and 2 is Strength.
        book.personalityText = texts[0];
        book.secretText = texts[1];
        book.strengthText = texts[2];
        book.personalityPrice = prices[0];
        book.secretPrice = prices[1];
        book.strengthPrice = prices[2];
    }

    // The how-to-play carousel (tag "TutoPanel"): pages side by side, 1024 px apart.
    static void Info(Transform canvas)
    {
        var rt = Panel("InfoPanel", canvas);
        rt.tag = "TutoPanel";
        var info = rt.gameObject.AddComponent<InfoPanel>();
        // The Panel helper's root carries a CanvasGroup, which is handed to InfoPanel here.
        info.canvasGroup = rt.GetComponent<CanvasGroup>();
        info.tutorialContentHolder = Ui("TutorialContent", rt, 0f, 0f, 1024f, 600f).gameObject;
        info.infoTotalHolder = Ui("InfoPages", info.tutorialContentHolder.transform, 0f, 0f, 0f, 0f).gameObject; // a point the pages hang from
        for (int i = 0; i < 3; i++)
        {
            // Pages sit at x 0, 1024 and 2048 along the holder. The content area is one page wide,
            // so moving the holder by −1024 brings page 2 to where page 1 was.
            Image("InfoPage" + (i + 1), info.infoTotalHolder.transform, i * 1024f, 0f, 1024f, 600f, "Sprites/Info/Page" + (i + 1));
        }
        info.leftButton = Button("InfoLeftButton", rt, "<", info.MoveLeft, -560f, 0f, 80f, 80f).gameObject;
        info.rightButton = Button("InfoRightButton", rt, ">", info.MoveRight, 560f, 0f, 80f, 80f).gameObject;
        Button("CloseInfoButton", rt, "Close", info.HideInfo, 560f, 310f, 100f, 70f);
    }

    // A pooled UI prefab: a RectTransform root with a PooledObject and an Image.
    static Image Pooled(string name, float size)
    {
        // A null parent makes this image a standalone root, as every prefab builder below needs.
        // The size is used for both width and height.
        var image = Image(name, null, 0f, 0f, size, size);
        image.gameObject.AddComponent<PooledObject>();
        return image;
    }

    /// <summary>
    /// The prefab root carries PooledObject through Pooled, which matches the PooledObject type
    /// that IngredientsPanel loads it as.
    /// </summary>
    [PrefabBuilder(LabPrefabs + "IngredientHolder")]
    public static GameObject IngredientHolderPrefab()
    {
        var root = Pooled("IngredientHolder", 100f);
        var holder = root.gameObject.AddComponent<IngredientHolder>();
        holder.mainImage = Image("MainImage", root.transform, 0f, 10f, 80f, 80f);
        holder.mainImage.raycastTarget = false;
        holder.counterLabel = Label("Counter", root.transform, "", 25f, -35f, 60f, 30f);
        return root.gameObject;
    }

    [PrefabBuilder(LabPrefabs + "FlyingIngredient")]
    public static GameObject FlyingIngredientPrefab()
    {
        // This prefab has no PooledObject, which matches LabPanel loading it as a plain
        // GameObject.
        var image = Image("FlyingIngredient", null, 0f, 0f, 80f, 80f);
        image.raycastTarget = false;
        image.gameObject.AddComponent<FlyingIngredient>();
        return image.gameObject;
    }

    [PrefabBuilder(LabPrefabs + "FlyingProduct")]
    public static GameObject FlyingProductPrefab()
    {
        var image = Image("FlyingProduct", null, 0f, 0f, 100f, 100f);
        image.raycastTarget = false;
        image.gameObject.AddComponent<FlyingProduct>();
        return image.gameObject;
    }

    [PrefabBuilder(LabPrefabs + "MusicalNote")]
    public static GameObject MusicalNotePrefab()
    {
        var image = Pooled("MusicalNote", 40f);
        image.raycastTarget = false;
        var note = image.gameObject.AddComponent<MusicalNote>();
        // The component is given a reference to the root's own Image. It also receives the two
        // note sprites loaded from the lab sprite folder.
        note.image = image;
        note.noteSprites = new List<Sprite> { Resources.Load<Sprite>("Sprites/Lab/Note1"), Resources.Load<Sprite>("Sprites/Lab/Note2") };
        return image.gameObject;
    }

    [PrefabBuilder(LabPrefabs + "PlatformProductHolder")]
    public static GameObject PlatformProductHolderPrefab()
    {
        var root = Pooled("PlatformProductHolder", 100f);
        var holder = root.gameObject.AddComponent<PlatformProductHolder>();
        // Unlike the ingredient holder, this main image keeps raycastTarget at its default.
        holder.mainImage = Image("MainImage", root.transform, 0f, 10f, 80f, 80f);
        holder.counterLabel = Label("Counter", root.transform, "", 25f, -35f, 60f, 30f);
        return root.gameObject;
    }

    // A row of the recipe book: product, name, price and buy button; once bought, a tap shows its combinations.
    [PrefabBuilder(LabPrefabs + "RecipeHolder")]
    public static GameObject RecipeHolderPrefab()
    {
        var root = Ui("RecipeHolder", null, 0f, 0f, 520f, 120f);
        root.gameObject.AddComponent<PooledObject>();
        // The LayoutElement lets a layout group on the scroll content read this row's size.
        root.gameObject.AddComponent<LayoutElement>();
        var holder = root.gameObject.AddComponent<RecipeHolder>();
        holder.recipeInfoHolder = Ui("RecipeInfo", root, 0f, 0f, 520f, 120f);
        holder.clickableImage = Image("ClickableImage", holder.recipeInfoHolder, 0f, 0f, 520f, 120f);
        // The clickable image covers the whole 520 by 120 row, and ShowHide runs on a tap anywhere
        // on it. The buy button is created later in the same holder, so it draws over the image.
        holder.clickableImage.gameObject.AddComponent<Button>().onClick.AddListener(holder.ShowHide);
        holder.productImage = Image("ProductImage", holder.recipeInfoHolder, -200f, 0f, 100f, 100f);
        holder.productNameLabel = Label("ProductName", holder.recipeInfoHolder, "", -20f, 20f, 240f, 40f);
        holder.priceSection = Ui("PriceSection", holder.recipeInfoHolder, -20f, -30f, 200f, 40f).gameObject;
        Image("CoinIcon", holder.priceSection.transform, -70f, 0f, 40f, 40f, "Sprites/UI/Coin");
        holder.priceLabel = Label("PriceLabel", holder.priceSection.transform, "", 30f, 0f, 120f, 40f);
        holder.purchaseButtonHolder = Ui("PurchaseButtonHolder", holder.recipeInfoHolder, 190f, 0f, 120f, 60f).gameObject;
        holder.purchaseButton = Button("PurchaseButton", holder.purchaseButtonHolder.transform, "Buy", holder.PurchaseRecipe, 0f, 0f, 120f, 60f);
        // The combinations area starts 120 below the row's centre. The RecipeCombination and
        // RecipeSeparator prefabs are loaded so that pooled copies can be placed there.
        holder.combinationHolder = Ui("Combinations", root, 0f, -120f, 520f, 120f);
        holder.combinationObj = Resources.Load<PooledObject>(LabPrefabs + "RecipeCombination");
        holder.recipeSeparator = Resources.Load<PooledObject>(LabPrefabs + "RecipeSeparator");
        return root.gameObject;
    }

    // "ingredient 1 + ingredient 2 = product"
    [PrefabBuilder(LabPrefabs + "RecipeCombination")]
    public static GameObject RecipeCombinationPrefab()
    {
        var root = Ui("RecipeCombination", null, 0f, 0f, 520f, 100f);
        root.gameObject.AddComponent<PooledObject>();
        var combination = root.gameObject.AddComponent<RecipeCombination>();
        // The five items are spaced evenly at x −180, −90, 0, 90 and 180.
        combination.ingredient1Image = Image("Ingredient1", root, -180f, 0f, 80f, 80f);
        Label("Plus", root, "+", -90f, 0f, 40f, 40f);
        combination.ingredient2Image = Image("Ingredient2", root, 0f, 0f, 80f, 80f);
        Label("Equals", root, "=", 90f, 0f, 40f, 40f);
        combination.productImage = Image("Product", root, 180f, 0f, 80f, 80f);
        return root.gameObject;
    }

    [PrefabBuilder(LabPrefabs + "RecipeSeparator")]
    public static GameObject RecipeSeparatorPrefab()
    {
        var image = Pooled("RecipeSeparator", 10f);
        // Pooled makes only square images, so the size is overwritten afterward to a 480 by 4
        // line.
        image.rectTransform.sizeDelta = new Vector2(480f, 4f);
        image.raycastTarget = false;
        return image.gameObject;
    }

    [PrefabBuilder(LabPrefabs + "BestiaryMonsterButton")]
    public static GameObject BestiaryMonsterButtonPrefab()
    {
        var image = Image("BestiaryMonsterButton", null, 0f, 0f, 120f, 120f);
        var button = image.gameObject.AddComponent<BestiaryMonsterButton>();
        // The root image serves as both the monster icon and the Button's graphic, and a click
        // calls SetMonsterData with no argument.
        button.monsterIcon = image;
        image.gameObject.AddComponent<Button>().onClick.AddListener(button.SetMonsterData);
        return image.gameObject;
    }

    [PrefabBuilder(LabPrefabs + "BestiaryAttack")]
    public static GameObject BestiaryAttackPrefab()
    {
        // The attack icon is a bare image with no script or pool component, and it ignores
        // raycasts.
        var image = Image("BestiaryAttack", null, 0f, 0f, 70f, 70f);
        image.raycastTarget = false;
        return image.gameObject;
    }
}
