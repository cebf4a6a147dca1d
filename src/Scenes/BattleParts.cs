// The battle in the level scenes (Battle, BattleManager, BattlePanel and its panels, the "BATTLE" and
// "PLATFORMING" transitions on the level's camera) and the prefabs the battle code loads or holds: Prefabs/Emoji, the
// monsters' and Gallanix's Spine characters (Prefabs/Characters/<uiSpinePlayerName>), the flying coin and ingredient.
using Gallanix.BattleSystem;
using Spine.Unity;
using TelneRen.Gameplay;
using TelneRen.Pooling;
using TelneRen.Spine;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

public static partial class SceneParts
{
    /// <summary>
    /// Shared by the builders' attributes and the loads below, so the built and loaded paths stay
    /// the same.
    /// </summary>
    public const string EmojiPath = "Prefabs/Emoji";
    public const string UICoinPath = "Prefabs/Battle/UICoin";
    public const string UIIngredientPath = "Prefabs/Battle/UIIngredient";

    /// <summary>
    /// Builds the battle under the level's canvas and wires its references both ways: the manager
    /// and panel point at each other, and the player and enemy are handed to the manager. The
    /// camera transitions go first, then the describer, then the UI tree.
    /// </summary>
    static partial void AddBattle(Transform canvas, Camera camera)
    {
        AddBattleTransitions(camera);
        DescribeBattle();

        // The root spans 1280 by 720, the same extent as every full-screen background below.
        var battle = Ui("Battle", canvas, 0f, 0f, 1280f, 720f).gameObject.AddComponent<Battle>();
        var screen = Panel("BattleCanvas", battle.transform);
        battle.canvas = screen.gameObject;
        // One object carries the four battle services; nothing in this builder keeps a reference
        // to them.
        Go("BattleSystems", battle.transform, typeof(BattleLogger), typeof(DecisionTreeManager), typeof(EmojiPowerupManager), typeof(TokenEmojiManager));

        var manager = Go("BattleManager", screen, typeof(BattleManager)).GetComponent<BattleManager>();
        battle.battleGameManager = manager;
        var panel = Panel("BattlePanel", screen).gameObject.AddComponent<BattlePanel>();
        // The manager and panel each hold the other, so both assignments are needed.
        panel.battleManager = manager;
        manager.battlePanel = panel;
        // The chained assignment gives the manager and the panel the same clip.
        manager.cageFallsSFX = panel.cageFallsSFX = Resources.Load<AudioClip>("Audio/Battle/CageFalls");
        manager.battleLostSFX = Resources.Load<AudioClip>("Audio/Battle/BattleLost");
        // These loads find PooledObject because UICoin and UIIngredient add it; they must run
        // before WonPanel, which copies them from the manager.
        manager.uiCoin = Resources.Load<GameObject>(UICoinPath).GetComponent<PooledObject>();
        manager.uiIngredient = Resources.Load<GameObject>(UIIngredientPath).GetComponent<PooledObject>();

        panel.background = Image("Background", panel.transform, 0f, 0f, 1280f, 720f, "Sprites/Battle/Background");
        // The prefab itself, not an instance.
        panel.emojiObject = Resources.Load<GameObject>(EmojiPath);

        // Gallanix on the left: its base, the avatar that hides, its Spine character, its speech bubble.
        panel.playerArea = Ui("PlayerArea", panel.transform, -360f, -60f, 400f, 400f).gameObject;
        panel.playerBase = Image("PlayerBase", panel.playerArea.transform, 0f, -170f, 360f, 80f, "Sprites/Battle/PlayerBase");
        // The Player component sits on its own avatar image, which becomes player.avatar.
        var player = Image("Gallanix", panel.playerArea.transform, 0f, 0f, 300f, 300f).gameObject.AddComponent<Gallanix.BattleSystem.Player>();
        player.avatar = player.GetComponent<Image>();
        player.avatarColor = Color.white;
        var gallanix = SpineCharacter("Spine", player.transform, Characters.Gallanix);
        player.skeletonGraphic = gallanix.GetComponent<SkeletonGraphic>();
        // One SpineAnimationPlayer serves as both the player's animator and the panel's.
        player.animationPlayer = panel.playerSpineAnimator = gallanix;
        player.attackSFX = Resources.Load<AudioClip>("Audio/Battle/PlayerAttack");
        player.evadeSFX = Resources.Load<AudioClip>("Audio/Battle/Evade");
        player.earnPointSFX = Resources.Load<AudioClip>("Audio/Battle/EarnPoint");
        player.winBattleSFX = Resources.Load<AudioClip>("Audio/Battle/WinBattle");
        player.winFrizesSFX = Resources.Load<AudioClip>("Audio/Battle/WinPrizes");
        player.crySFX = Resources.Load<AudioClip>("Audio/Battle/Cry");
        manager.player = player;
        // Offset toward the middle: -360 + 160 puts this bubble at -200, and the enemy's 360 - 160
        // puts that one at 200.
        panel.playerSpeechBubble = SpeechBubble("PlayerBubble", panel.playerArea.transform, 160f);

        // The monster on the right: sprite (the avatar) or Spine character, the witness friends, the cage, its bubble.
        panel.enemyArea = Ui("EnemyArea", panel.transform, 360f, -60f, 400f, 400f).gameObject;
        panel.enemyBase = Image("EnemyBase", panel.enemyArea.transform, 0f, -170f, 360f, 80f, "Sprites/Battle/EnemyBase");
        // Sprite and Spine holder share the same 300 by 300 spot.
        panel.enemySprite = Image("EnemySprite", panel.enemyArea.transform, 0f, 0f, 300f, 300f);
        panel.enemySpineHolder = Ui("EnemySpine", panel.enemyArea.transform, 0f, 0f, 300f, 300f).gameObject;
        // Enemy sits on its own object and shows itself through the panel's sprite.
        var enemy = Go("Monster", panel.enemyArea.transform, typeof(Enemy)).GetComponent<Enemy>();
        enemy.avatar = panel.enemySprite;
        enemy.avatarColor = Color.white;
        enemy.attackSFX = Resources.Load<AudioClip>("Audio/Battle/MonsterAttack");
        enemy.earnPointSFX = Resources.Load<AudioClip>("Audio/Battle/MonsterEarnPoint");
        manager.enemy = enemy;
        // Friend and Loty load the same animation list; each holder is the animator's own object.
        panel.friendSpineAnimator = SpineCharacter("Amigo", panel.enemyArea.transform, Characters.Friend);
        panel.friendSpineHolder = panel.friendSpineAnimator.gameObject;
        panel.lotySpineAnimator = SpineCharacter("Loty", panel.enemyArea.transform, Characters.Friend);
        panel.lotySpineHolder = panel.lotySpineAnimator.gameObject;
        // Back and front share one rect; in UI, later siblings draw over earlier ones, so
        // everything made before the cage front draws under it.
        panel.cageBack = Image("CageBack", panel.enemyArea.transform, 0f, 90f, 320f, 360f, "Sprites/Battle/CageBack");
        panel.cageFront = Image("CageFront", panel.enemyArea.transform, 0f, 90f, 320f, 360f, "Sprites/Battle/CageFront");
        panel.enemySpeechBubble = SpeechBubble("EnemyBubble", panel.enemyArea.transform, -160f);

        // Each info sits above its area, at the same x of -360 or 360.
        panel.playerCharacterInfo = CharacterInfo("PlayerInfo", panel.transform, -360f);
        panel.enemyCharacterInfo = CharacterInfo("EnemyInfo", panel.transform, 360f);

        // The tray of the player's products, shown from the bottom edge while the player chooses.
        var tray = Ui("EmojiSelectionArea", panel.transform, 0f, 0f, 1280f, 220f);
        // Anchors and pivot at the bottom centre replace the placement Ui gave it.
        tray.anchorMin = tray.anchorMax = tray.pivot = new Vector2(0.5f, 0f);
        // Dropped 180 of its 220 units below the bottom edge, so 40 stay on screen.
        tray.anchoredPosition = new Vector2(0f, -180f);
        var area = tray.gameObject.AddComponent<EmojiSelectionArea>();
        area.decorator = Image("Decorator", tray, 0f, 90f, 1280f, 40f, "Sprites/Battle/TrayHandle").rectTransform;
        area.emojiDisplay = Ui("Emojis", tray, 0f, -20f, 1200f, 160f).gameObject;
        panel.emojiSelectionArea = area;

        // BattleEnd's message label lives inside its EndScreen panel.
        var end = Go("BattleEnd", panel.transform, typeof(BattleEnd)).GetComponent<BattleEnd>();
        end.endScreenDisplay = Panel("EndScreen", end.transform).gameObject;
        end.message = Label("Message", end.endScreenDisplay.transform);
        panel.battleEnd = end;

        // The result panels are made last, so they draw over the rest of the battle.
        panel.battleWonPanel = WonPanel(panel.transform, battle, manager);
        panel.battleLostPanel = LostPanel(panel.transform, battle);
        // Read after LostPanel returns, so the panel and the lost panel hold the same image.
        panel.comicImage = panel.battleLostPanel.comicImage;
        panel.ranAwayPanel = RanAwayPanel(panel.transform, battle);
    }

    // `show` names the animation each Spine character on a canvas plays: "Alux(Clone)  [spine Attack]".
    static void DescribeBattle()
    {
        // Objects with no SkeletonGraphic, or no animation on track 0, get null and no label.
        Describe(g =>
        {
            var skeleton = g.GetComponent<SkeletonGraphic>();
            var track = skeleton == null ? null : skeleton.AnimationState.GetCurrent(0);
            return track == null ? null : "[spine " + track.Animation.Name + "]";
        });
    }

    // "BATTLE" flashes and wipes into the battle, "PLATFORMING" wipes back; GameCamera picks them by id.
    static void AddBattleTransitions(Camera camera)
    {
        // A BATTLE transition is added on each call, while PLATFORMING is added only when none
        // exists.
        var battleTransition = Go("BattleTransition", camera.transform).AddComponent<BattleTransition>();
        battleTransition.id = "BATTLE";
        battleTransition.transitionMaterial = Resources.Load<Material>("Materials/BattleTransition");
        battleTransition.transitionInTexture = Resources.Load<Texture2D>("Textures/Transitions/BattleIn");
        battleTransition.transitionOutTexture = Resources.Load<Texture2D>("Textures/Transitions/BattleOut");
        // Both directions last one second.
        battleTransition.transitionInDuration = battleTransition.transitionOutDuration = 1f;
        // The true argument includes inactive children in the search.
        foreach (var transition in camera.GetComponentsInChildren<CameraTransitionBase>(true))
        {
            if (transition.id == "PLATFORMING")
            {
                // An existing PLATFORMING transition ends the method before a second one is made.
                return;
            }
        }
        // A plain CameraTransitionBase with only an id and a material; no textures or durations
        // are set here.
        var platforming = Go("PlatformingTransition", camera.transform).AddComponent<CameraTransitionBase>();
        platforming.id = "PLATFORMING";
        platforming.transitionMaterial = Resources.Load<Material>("Materials/PlatformingTransition");
    }

    static BattleSpeechBubble SpeechBubble(string name, Transform parent, float x)
    {
        // Both kinds of bubble live in one 220 by 160 object at y 230.
        var bubble = Ui(name, parent, x, 230f, 220f, 160f).gameObject.AddComponent<BattleSpeechBubble>();
        // A small bubble with its emoji holder, then a wider phrase bubble with its own holder,
        // stacked in the same spot.
        bubble.bubbleHolder = Image("Bubble", bubble.transform, 0f, 0f, 160f, 140f, "Sprites/Battle/Bubble").gameObject;
        bubble.emojiHolder = Ui("EmojiHolder", bubble.transform, 0f, 10f, 100f, 100f).gameObject;
        bubble.phraseBubbleHolder = Image("PhraseBubble", bubble.transform, 0f, 0f, 220f, 160f, "Sprites/Battle/PhraseBubble").gameObject;
        bubble.phraseEmojiHolder = Ui("PhraseEmojiHolder", bubble.transform, 0f, 10f, 200f, 120f).gameObject;
        return bubble;
    }

    // The name over the power bar (a slider whose fill ripples like a liquid).
    static BattleCharacterInfo CharacterInfo(string name, Transform parent, float x)
    {
        // Infos sit at y 300 in a 420 by 80 box holding the 400-wide name and bar.
        var info = Ui(name, parent, x, 300f, 420f, 80f).gameObject.AddComponent<BattleCharacterInfo>();
        info.characterNameLabel = Label("Name", info.transform, "", 0f, 20f, 400f, 36f);
        info.characterPowerSlider = Ui("PowerBar", info.transform, 0f, -20f, 400f, 30f).gameObject.AddComponent<Slider>();
        // Two liquid strips side by side: the second starts one width, 400, to the right of the
        // first.
        var fill = Ui("Fill", info.characterPowerSlider.transform, 0f, 0f, 400f, 30f).gameObject.AddComponent<PowerBarLiquidEffect>();
        fill.image1 = Image("Liquid1", fill.transform, 0f, 0f, 400f, 30f, "Sprites/Battle/PowerLiquid").rectTransform;
        fill.image2 = Image("Liquid2", fill.transform, 400f, 0f, 400f, 30f, "Sprites/Battle/PowerLiquid").rectTransform;
        return info;
    }

    // A banner: a label in a faded group.
    static RectTransform Banner(string name, Transform parent, string text)
    {
        // Every banner sits at y 200, 600 by 120, whatever panel holds it.
        var banner = Ui(name, parent, 0f, 200f, 600f, 120f);
        // The CanvasGroup is added with its defaults; nothing here fades it.
        banner.gameObject.AddComponent<CanvasGroup>();
        Label("Text", banner, text, 0f, 0f, 600f, 120f);
        return banner;
    }

    static BattleWonPanel WonPanel(Transform parent, Battle battle, BattleManager manager)
    {
        var won = Panel("BattleWonPanel", parent).gameObject.AddComponent<BattleWonPanel>();
        // The full-screen backgrounds of all three result panels use 1280 by 720.
        won.backgroundImage = Image("Background", won.transform, 0f, 0f, 1280f, 720f, "Sprites/Battle/WonBackground");
        won.sunRays1 = Image("SunRays1", won.transform, 0f, 0f, 600f, 600f, "Sprites/Battle/SunRays1");
        won.sunRays2 = Image("SunRays2", won.transform, 0f, 0f, 600f, 600f, "Sprites/Battle/SunRays2");
        won.iconHolder = Image("IconHolder", won.transform, 0f, 0f, 300f, 300f, "Sprites/Battle/IconHolder");
        // The rumbling icon shows the cage sprite; monsterIcon gets no sprite here.
        won.rumblingMonsterIcon = Image("RumblingMonster", won.transform, 0f, 0f, 240f, 240f, "Sprites/Battle/Cage");
        won.monsterIcon = Image("MonsterIcon", won.transform, 0f, 0f, 240f, 240f);
        // Bare particle systems with default settings.
        won.starsLoop = Go("StarsLoop", won.transform).AddComponent<ParticleSystem>();
        won.startBurst = Go("StarBurst", won.transform).AddComponent<ParticleSystem>();
        // Copied from the manager, so the manager's loads must come first.
        won.uiCoin = manager.uiCoin;
        won.uiIngredient = manager.uiIngredient;
        won.banner = Banner("Banner", won.transform, "Monster captured!");
        // Continue goes straight back to platforming.
        won.resetButton = Button("ContinueButton", won.transform, "Continue", battle.TransitionToPlatforming, 0f, -280f).gameObject;
        won.gallanixWinsBattleSFX = Resources.Load<AudioClip>("Audio/Battle/GallanixWins");
        won.gallanixGetsPrizesSFX = Resources.Load<AudioClip>("Audio/Battle/GallanixGetsPrizes");
        return won;
    }

    static BattleLostPanel LostPanel(Transform parent, Battle battle)
    {
        var lost = Panel("BattleLostPanel", parent).gameObject.AddComponent<BattleLostPanel>();
        lost.backgroundImage = Image("Background", lost.transform, 0f, 0f, 1280f, 720f, "Sprites/Battle/LostBackground");
        lost.dropParticles = Go("DropParticles", lost.transform).AddComponent<ParticleSystem>();
        lost.dropSkullParticles = Go("SkullParticles", lost.transform).AddComponent<ParticleSystem>();
        lost.banner = Banner("Banner", lost.transform, "You lost...");
        // Placed at -300 rather than the other panels' -280, below the 450-tall comic at -60.
        lost.comicImage = Image("Comic", lost.transform, 0f, -60f, 800f, 450f);
        lost.resetButton = Button("ContinueButton", lost.transform, "Continue", battle.TransitionToPlatforming, 0f, -300f).gameObject;
        // The same clip path the manager loads for battleLostSFX.
        lost.battleLostSFX = Resources.Load<AudioClip>("Audio/Battle/BattleLost");
        return lost;
    }

    static RanAwayPanel RanAwayPanel(Transform parent, Battle battle)
    {
        var ran = Panel("RanAwayPanel", parent).gameObject.AddComponent<RanAwayPanel>();
        ran.backgroundImage = Image("Background", ran.transform, 0f, 0f, 1280f, 720f, "Sprites/Battle/RanAwayBackground");
        ran.monsterFootprintHolder = Footprints("MonsterFootprints", ran.transform, "Sprites/Battle/MonsterFootprint");
        ran.playerFootprintHolder = Footprints("PlayerFootprints", ran.transform, "Sprites/Battle/PlayerFootprint");
        // Two banners, one for each side that ran; both are built, and neither is hidden here.
        ran.monsterBanner = Banner("MonsterBanner", ran.transform, "The monster ran away!");
        ran.playerBanner = Banner("PlayerBanner", ran.transform, "You ran away!");
        // The button's own callback runs OnResetButtonPressed; the listener added next then calls
        // TransitionToPlatforming, as UnityEvent calls listeners in the order they were added.
        var button = Button("ContinueButton", ran.transform, "Continue", ran.OnResetButtonPressed, 0f, -280f);
        button.onClick.AddListener(battle.TransitionToPlatforming);
        ran.resetButton = button.gameObject;
        return ran;
    }

    static FootprintHolder Footprints(string name, Transform parent, string sprite)
    {
        var holder = Ui(name, parent, 0f, 0f, 1000f, 100f).gameObject.AddComponent<FootprintHolder>();
        // The holder's list is made fresh on each call.
        holder.footprintList = new System.Collections.Generic.List<Footprint>();
        // Five prints at x -400, -200, 0, 200 and 400, spread across the 1000-wide holder.
        for (int i = 0; i < 5; i++)
        {
            var footprint = Ui("Footprint" + i, holder.transform, -400f + 200f * i, 0f, 80f, 80f).gameObject.AddComponent<Footprint>();
            footprint.footprint = Image("Print", footprint.transform, 0f, 0f, 80f, 80f, sprite);
            // The glow sprite path adds "Glow", for example Sprites/Battle/MonsterFootprintGlow.
            footprint.footprintGlow = Image("Glow", footprint.transform, 0f, 0f, 80f, 80f, sprite + "Glow");
            holder.footprintList.Add(footprint);
        }
        return holder;
    }

    // A Spine character on the canvas: its skeleton lists the animations (name, seconds) it has.
    static SpineAnimationPlayer SpineCharacter(string name, Transform parent, params (string name, float seconds)[] animations)
    {
        // A null parent makes the character a root, as the prefab builders below use it.
        var rt = Ui(name, parent, 0f, 0f, 300f, 300f);
        // The object name and the skeleton data share the name argument.
        rt.gameObject.AddComponent<SkeletonGraphic>().skeletonDataAsset = SkeletonData(name, animations);
        return rt.gameObject.AddComponent<SpineAnimationPlayer>();
    }

    /// <summary>
    /// Animation lists shared by more than one character: Friend serves both Amigo and Loty.
    /// </summary>
    static class Characters
    {
        /// <summary>
        /// Passed whole as the params array of SpineCharacter.
        /// </summary>
        public static readonly (string, float)[] Gallanix = { ("Idle", 1f), ("Attack", 1f), ("Grow", 1f), ("Damage", 0.8f), ("Deathg", 1.5f) };
        public static readonly (string, float)[] Friend = { ("Idle", 1f), ("Attack", 1f), ("Hit", 0.8f), ("Celebrate", 1f), ("Doubt", 1f), ("Fall", 1.5f) };
    }

    // The monsters' battle characters, one per uiSpinePlayerName in Resources/Monsters. Alux also plays the
    // "Gallanix starts" moods; the others have only some names, the rest played through BattlePanel's fallbacks.
    [PrefabBuilder("Prefabs/Characters/Alux")]
    public static GameObject Alux() => SpineCharacter("Alux", null, ("Idle", 1f), ("Attack", 1f), ("Grow", 1f), ("Damage", 0.8f),
        ("Death", 1.5f), ("Error", 1f), ("Celebrate", 1f), ("Thank", 1f), ("Sad", 1f), ("Doubt", 1f)).gameObject;

    /// <summary>
    /// Each builder's path ends with the name it passes, which also names the root object.
    /// </summary>
    [PrefabBuilder("Prefabs/Characters/Chaneque")]
    public static GameObject Chaneque() => SpineCharacter("Chaneque", null, ("Idle", 1f), ("Attack", 1f), ("Celebrate", 1f),
        ("Hit", 0.8f), ("Die", 1.5f), ("Doubt", 1f)).gameObject;

    /// <summary>
    /// Nahual has no Celebrate, Thank, Sad or Doubt, unlike Alux.
    /// </summary>
    [PrefabBuilder("Prefabs/Characters/Nahual")]
    public static GameObject Nahual() => SpineCharacter("Nahual", null, ("Idle", 1f), ("Attack", 1f), ("Grow", 1f), ("Damage", 0.8f),
        ("Death", 1.5f), ("Error", 1f)).gameObject;

    /// <summary>
    /// Chamuco, like Chaneque, uses Hit and Die where Alux uses Damage and Death, and adds Win.
    /// </summary>
    [PrefabBuilder("Prefabs/Characters/Chamuco")]
    public static GameObject Chamuco() => SpineCharacter("Chamuco", null, ("Idle", 1f), ("Attack", 1f), ("Win", 1f), ("Hit", 0.8f),
        ("Die", 1.5f), ("Doubt", 1f)).gameObject;

    // An emoji: its product's picture, and its value when asked (or when it has no picture).
    [PrefabBuilder(EmojiPath)]
    public static GameObject Emoji()
    {
        // The root is 100 by 100, the size of its image.
        var emoji = Ui("Emoji", null, 0f, 0f, 100f, 100f).gameObject.AddComponent<Gallanix.BattleSystem.Emoji>();
        // Set fills the Emoji's image and text fields by name.
        Set(emoji, "image", Image("Image", emoji.transform, 0f, 0f, 100f, 100f));
        Set(emoji, "text", Label("Value", emoji.transform, "", 0f, -40f, 100f, 30f));
        return emoji.gameObject;
    }

    // The coin and the ingredient that fly from a monster to the top bar.
    [PrefabBuilder(UICoinPath)]
    public static GameObject UICoin()
    {
        // A 60 by 60 coin; the ingredient below is 80 by 80 and has no sprite of its own here.
        var coin = Image("UICoin", null, 0f, 0f, 60f, 60f, "Sprites/UI/Coin");
        coin.gameObject.AddComponent<PooledObject>();
        return coin.gameObject;
    }

    [PrefabBuilder(UIIngredientPath)]
    public static GameObject UIIngredient()
    {
        var ingredient = Image("UIIngredient", null, 0f, 0f, 80f, 80f);
        ingredient.gameObject.AddComponent<PooledObject>();
        // UIIngredient is added alongside PooledObject on the same image object.
        ingredient.gameObject.AddComponent<UIIngredient>();
        return ingredient.gameObject;
    }
}
