// The platformer levels, Level-0 (the tutorial) and Level-1, and the prefabs their pools copy. The world is
// laid out in x (right) and y (up) at z = 0, ground tops at y = 0; boxes are 4 deep.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Gallanix;
using Gallanix.BattleSystem;
using Gallanix.LabSystem;
using Gallanix.PlatformSystem;
using Spine.Unity;
using TelneRen.Gameplay;
using TelneRen.Pooling;
using TelneRen.Spine;
using TelneRen.UserInput;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Player = Gallanix.PlatformSystem.Player;

public static partial class SceneParts
{
    // The tutorial: the controls' sign, coins, the ingredients of the first mix and a checkpoint, a monster holding the
    // door shut until the tongue kills it, then the end.
    [SceneBuilder("Level-0")]
    public static void Level0()
    {
        var manager = LevelManager();
        var chunk = Chunk(manager, 20f, 0f);
        Block("Ground", chunk, 25f, -0.5f, 70f, 1f);
        // The wall's inner face at x -10 meets the ground's left end.
        Block("WallLeft", chunk, -10.5f, 5f, 1f, 12f);
        var sign = Go("WallTutorial", chunk).AddComponent<WallTutorialManager>();
        sign.transform.position = new Vector3(2f, 4f, 0f);
        sign.movilTuto = Go("MobileHint", sign.transform).AddComponent<TextMesh>().gameObject;
        sign.movilTuto.GetComponent<TextMesh>().text = "Slide to run, A jumps, B licks";
        sign.keyboardTuto = Go("KeyboardHint", sign.transform).AddComponent<TextMesh>().gameObject;
        sign.keyboardTuto.GetComponent<TextMesh>().text = "Arrows run, Space jumps, X licks";
        Coins(chunk, 3f, 3);
        // The pick-up gives what the first recipe (IN_01 + IN_02) needs and is missing, and shows the mixer's tutorial.
        var pickUp = Block("IngredientPickUp", chunk, 6.5f, 1f, 1f, 1f, true, "Tutorial").AddComponent<AwardMissingIngredients>();
        pickUp.ingredientsToCheck = new List<IngredientData> { Resources.Load<IngredientData>("Ingredients/IN_01"), Resources.Load<IngredientData>("Ingredients/IN_02") };
        CheckPointAt(manager, chunk, 1, 8f);
        var tutorial = Go("TutorialDoor", chunk).AddComponent<TutorialEmotimonster>();
        // Without ingredients this monster gets no EmotionMonster, so the tutorial monster drops
        // no bubbles.
        tutorial.emotimonster = new List<Killable> { Monster(chunk, 14f, null) };
        tutorial.door = Block("Door", chunk, 18f, 4f, 1f, 8f).transform;
        Block("TutorialEnd", chunk, 26f, 1.5f, 2f, 3f, true).AddComponent<TutorialEnd>();
        var canvas = LevelCommon(manager);
        var tip = Ui("MojiMixTutorialPanel", canvas, 0f, -250f, 800f, 100f);
        tip.gameObject.AddComponent<MojiMixTutorialPanel>();
        Label("Text", tip, "New ingredients! Mix two of them in the mixer", 0f, 0f, 800f, 100f);
    }

    // Two chunks: coins, a monster that bursts into ingredient bubbles, a one-way platform, the drawing token and a
    // painted prop, a moving platform over a pit where a monster walks, a ghost; a monster spawner, the end door and the
    // cup out; a cup at the far left.
    [SceneBuilder("Level-1")]
    public static void Level1()
    {
        var manager = LevelManager();
        var first = Chunk(manager, 15f, 0f);
        // This ground spans x -10 to 40. The second chunk's ground spans 55 to 105, which leaves
        // the pit from 40 to 55 that the moving platform and the pit floor cover.
        Block("Ground", first, 15f, -0.5f, 50f, 1f);
        Block("WallLeft", first, -10.5f, 5f, 1f, 12f);
        var cup = Go("Cup", first).AddComponent<CupTransporter>();
        Block("CupTrigger", cup.transform, -7f, 1f, 1f, 2f, true, "Cup");
        Coins(first, 2f, 5);
        CheckPointAt(manager, first, 1, 9f);
        Monster(first, 13f, new[] { "Ingredients/IN_01", "Ingredients/IN_02", "Ingredients/IN_03" });
        Block("OneWayPlatform", first, 18f, 2.75f, 4f, 0.5f).layer = LayerMask.NameToLayer("OneWayPlatform");
        // This is one coin at y 4, above the one-way platform whose top is at 3.
        Coins(first, 18f, 1, 4f);
        var token = Block("DrawingToken", first, 22f, 1f, 1f, 1f, true);
        Art("Sprite", token.transform, "Sprites/Platformer/DrawingToken");
        token.AddComponent<DrawingCollectible>();
        var prop = Block("PaintedProp", first, 26f, 1.5f, 2f, 3f, true);
        prop.AddComponent<SpriteRenderer>().sprite = manager.GetComponent<DrawingPropsManager>().spritePH;
        prop.AddComponent<DrawingLevelProp>();
        var moving = Go("MovingPlatform", first).AddComponent<MovingPlatform>();
        moving.transform.position = new Vector3(41.5f, -0.25f, 0f);
        moving.path = new List<Vector3> { Vector3.zero, new Vector3(13f, 0f, 0f) };
        // The platform box is placed at the same point as its moving parent, so the two move
        // together with no offset.
        var platform = Block("Platform", moving.transform, 41.5f, -0.25f, 3f, 0.5f, false, "Platform");
        Set(moving, "_moveSpeed", 3f);
        Set(moving, "_pingPong", true);
        Set(moving, "_spriteRenderer", platform.AddComponent<SpriteRenderer>());
        Set(moving, "_sprites", new List<Sprite> { Resources.Load<Sprite>("Sprites/Platformer/Platform") });
        // The pit's floor, deep enough for the player to pass under the platform, low enough to jump out of.
        Block("Pit", first, 47.5f, -3f, 15f, 1f);
        var paths = Go("PathManager").AddComponent<PathManager>();
        // Path 0 runs through the pit at y -1.5 (x 41.5 to 53.5). That is below the platform's
        // underside at -0.5 and above the pit floor's top at -2.5. Path 1 runs high, at y 9, near
        // the left wall. The walker and the ghost pick their paths by index.
        paths.stagePaths = new List<PathManager.ActorPath> { StagePath(41.5f, 53.5f, -1.5f), StagePath(-8f, 2f, 9f) };
        Walker(first, 0, paths.stagePaths[0].path[0]);
        // The ghost floats on path 1 and chases the player; it passes through the player, whose ground rays do not see it.
        var ghost = Go("Ghost", first, typeof(CharacterController)).AddComponent<GameGhost>();
        ghost.gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
        // Ignoring a layer pair is a project-wide physics setting. From here on, every object on
        // "Ignore Raycast" stops colliding with the player, not just this ghost.
        Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Player"), ghost.gameObject.layer);
        ghost.transform.position = paths.stagePaths[1].path[0];
        ghost.motionSet = new GameGhost.ActorMotionSet { speedX = 1.5f, speedY = 1.5f };
        ghost.pathSet = new GameGhost.ActorPathSet { usePath = true, pathNumber = 1, pingPong = true, distanceToNode = 0.5f };

        // The entrance at 58 is 3 units into the second ground, which spans 55 to 105.
        var second = Chunk(manager, 80f, 58f);
        Block("Ground", second, 80f, -0.5f, 50f, 1f);
        Block("WallRight", second, 105.5f, 5f, 1f, 12f);
        // The cup at the far left sends the player to x 63 in the second chunk, between its
        // entrance at 58 and the spawner at 70.
        cup.destination = Go("CupDestination", second).transform;
        cup.destination.position = new Vector3(63f, 1.5f, 0f);
        CheckPointAt(manager, second, 2, 60f);
        var spawner = Block("EnemySpawner", second, 70f, 1.5f, 2f, 3f, true, "EnemySpawner").AddComponent<PlataformerEnemySpawner>();
        // The first not captured comes out: Alux, then its "Gallanix starts" version (the decision tree's battle).
        spawner.enemyPrefabs = new[] { Resources.Load<PooledObject>(MonsterPrefabPath + "M_01"), Resources.Load<PooledObject>(MonsterPrefabPath + "M_01_CHS") };
        Set(spawner, "_mapSprite", Art("MapIcon", spawner.transform, null, LayerMask.NameToLayer("Map")));
        spawner.gallanixTeleport = Go("GallanixTeleport", spawner.transform).transform;
        spawner.gallanixTeleport.position = new Vector3(66f, 1.5f, 0f);
        manager.enemySpawners.Add(spawner);
        EndDoor(second, Resources.Load<MonsterData>("Monsters/M_01"));
        var exit = Go("LevelCup", second).AddComponent<CupTransporter>();
        Block("CupTrigger", exit.transform, 98f, 1f, 1f, 2f, true, "LevelCup");
        LevelCommon(manager);
    }

    /// <summary>
    /// This must be a const because the PrefabBuilder attributes concatenate it, and attribute
    /// arguments have to be constant.
    /// </summary>
    const string MonsterPrefabPath = "Platformer/Monsters/";

    // The level's managers, first in the scene so that props and spawners find them awake.
    static LevelChunksManager LevelManager()
    {
        // The three managers share one GameObject, so manager.GetComponent reaches the checkpoint
        // and drawing-prop managers (used by CheckPointAt and by Level-1's painted prop).
        var go = Go("LevelManager", null, typeof(LevelChunksManager), typeof(CheckPointsManager), typeof(DrawingPropsManager));
        go.tag = "LevelManager";
        go.GetComponent<DrawingPropsManager>().spritePH = Resources.Load<Sprite>("Sprites/Platformer/PropPlaceholder");
        // This starts as an empty array, not null, because CheckPointAt appends to it and Append
        // on a null source throws.
        go.GetComponent<CheckPointsManager>().checkpoints = new CheckPoint[0];
        var manager = go.GetComponent<LevelChunksManager>();
        manager.levelChunks = new List<LevelChunk>();
        manager.enemySpawners = new List<PlataformerEnemySpawner>();
        manager.ChunkDistThreshold = 100f;
        return manager;
    }

    static Transform Chunk(LevelChunksManager manager, float x, float entranceX)
    {
        var chunk = Go("Chunk-" + manager.levelChunks.Count).AddComponent<LevelChunk>();
        chunk.transform.position = new Vector3(x, 0f, 0f);
        // The id and the name suffix are the count before the add, so each chunk's id is its index
        // in levelChunks: 0, 1, and so on.
        chunk.levelChunkId = manager.levelChunks.Count;
        chunk.entrance = Go("Entrance", chunk.transform).transform;
        chunk.entrance.position = new Vector3(entranceX, 1.5f, 0f);
        manager.levelChunks.Add(chunk);
        return chunk.transform;
    }

    // A box collider centred at (x, y) in the world, w x h, solid or a trigger.
    static GameObject Block(string name, Transform parent, float x, float y, float w, float h, bool trigger = false, string tag = null)
    {
        var go = Go(name, parent);
        // Positions are set in world space after parenting, so x and y are world coordinates
        // whatever the parent. Level-0's ground at 25 sits under a chunk at 20 and still spans x
        // -10 to 60.
        go.transform.position = new Vector3(x, y, 0f);
        var box = go.AddComponent<BoxCollider>();
        box.size = new Vector3(w, h, 4f);
        box.isTrigger = trigger;
        go.tag = tag;
        return go;
    }

    static SpriteRenderer Art(string name, Transform parent, string sprite, int layer = 0)
    {
        var renderer = Go(name, parent).AddComponent<SpriteRenderer>();
        // A null path leaves the renderer without a sprite, and the map description skips such
        // renderers.
        renderer.sprite = sprite == null ? null : Resources.Load<Sprite>(sprite);
        renderer.gameObject.layer = layer;
        return renderer;
    }

    static void Coins(Transform parent, float x, int count, float y = 1f)
    {
        for (int i = 0; i < count; i++)
        {
            // Coins sit 1 unit apart starting at x, so Coins(first, 2f, 5) places them at 2
            // through 6.
            var coin = Block("Coin", parent, x + i, y, 0.8f, 0.8f, true);
            Art("Sprite", coin.transform, "Sprites/Platformer/Coin");
            coin.AddComponent<Coin>().value = 1;
        }
    }

    static void CheckPointAt(LevelChunksManager manager, Transform chunk, int id, float x)
    {
        var checkPoint = Block("CheckPoint-" + id, chunk, x, 1.5f, 1f, 3f, true).AddComponent<CheckPoint>();
        checkPoint.id = id;
        var checkPoints = manager.GetComponent<CheckPointsManager>();
        // Checkpoints go into the array in call order, so Level-1 holds ids 1 then 2.
        checkPoints.checkpoints = checkPoints.checkpoints.Append(checkPoint).ToArray();
    }

    // A monster the tongue can kill (tag "Enemy", solid: the player licks or jumps over it); with ingredients it
    // bursts into their bubbles when it dies.
    static Killable Monster(Transform parent, float x, string[] ingredients)
    {
        // A centre at 1 with height 2 puts the monster's feet on the ground top at y 0.
        var go = Block("Emotimonster", parent, x, 1f, 1f, 2f, false, "Enemy");
        Art("Sprite", go.transform, "Sprites/Platformer/Emotimonster");
        var killable = go.AddComponent<Killable>();
        killable.maxHealth = 1;
        if (ingredients != null)
        {
            var monster = go.AddComponent<EmotionMonster>();
            monster.ingredients = ingredients.Select(Resources.Load<IngredientData>).ToList();
            monster.ingredientSpawner = Go("IngredientSpawner", go.transform).AddComponent<IngredientBubbleSpawner>();
            // The spawner sits half a unit above the monster's top (centre 1 and height 2 span 0
            // to 2), at the monster's world x.
            monster.ingredientSpawner.transform.position = new Vector3(x, 2.5f, 0f);
            monster.ingredientSpawner.ingredientBubble = Resources.Load<PooledObject>("Platformer/IngredientBubble");
            monster.ingredientSpawner.angleSpread = 120f;
            monster.ingredientSpawner.initialExplosionForce = 4f;
            monster.ingredientSpawner.ingredientGeneralXSpeed = 0.3f;
        }
        return killable;
    }

    // A stage path from (x1, y) to (x2, y).
    static PathManager.ActorPath StagePath(float x1, float x2, float y)
    {
        return new PathManager.ActorPath { path = new List<Vector3> { new Vector3(x1, y, 0f), new Vector3(x2, y, 0f) } };
    }

    // A monster (tag "Enemy", its Killable and EmotionMonster) walking back and forth on a stage path (GameActor) until
    // the tongue kills it.
    static void Walker(Transform parent, int path, Vector3 at)
    {
        var go = Go("WalkingMonster", parent, typeof(CharacterController), typeof(Killable), typeof(EmotionMonster), typeof(SpineAnimationPlayer));
        go.tag = "Enemy";
        go.transform.position = at;
        go.GetComponent<Killable>().maxHealth = 1;
        Skeleton("Skeleton", go.transform, new[] { ("Idle", 1f), ("Walk", 1f), ("Jump", 0.5f) });
        var actor = go.AddComponent<GameActor>();
        actor.emotimonster = go.GetComponent<EmotionMonster>();
        actor.motionSet = new GameActor.ActorMotionSet { speed = 2f, jumpForce = 8f, Gravity = 21f, animationTarget = go.GetComponent<SpineAnimationPlayer>() };
        actor.pathSet = new GameActor.ActorPathSet { usePath = true, pathNumber = path, pingPong = true, distanceToNode = 0.5f };
    }

    // The door stays down until the wall's monsters are captured and the player walks up to it; the cup behind it
    // goes back to the main menu.
    static void EndDoor(Transform parent, MonsterData monster)
    {
        var door = Go("LevelEndDoor", parent).AddComponent<LevelEndDoor>();
        // The icon's sprite path ends in the monster's ID, e.g. "Sprites/Monsters/Icons/M_01".
        var wall = Art("WallMonster", door.transform, "Sprites/Monsters/Icons/" + monster.ID).gameObject.AddComponent<WallMonsterIndicator>();
        wall._monsterData = monster;
        wall.transform.position = new Vector3(90f, 6f, 0f);
        // One capture opens the door, matching the single indicator in _monsters.
        Set(door, "_monstersToOpen", 1);
        Set(door, "_door", Block("Door", door.transform, 92f, 4f, 1f, 8f).transform);
        Set(door, "_feedbackText", Go("Sign", door.transform).AddComponent<TextMesh>());
        Set(door, "_notEnoughMonsterts", "Capture the monster on the wall to open the door");
        Set(door, "_enoughMonsterts", "Walk up to the door");
        Set(door, "_allMonsterts", "You captured all the monsters of this level!");
        Set(door, "_monsters", new List<WallMonsterIndicator> { wall });
        // The trigger (x 87 to 89) stands just left of the door at 92, so the player reaches it
        // before the door.
        var trigger = Block("DoorTrigger", door.transform, 88f, 1.5f, 2f, 3f, true).AddComponent<LevelEndDoorTriggerr>();
        Set(trigger, "_levelEndDoor", door);
    }

    // The player, its controls, the game manager, the cameras, the canvas with the map, powers and battle, the
    // persistent UI.
    static Transform LevelCommon(LevelChunksManager manager)
    {
        // The player starts at chunk 0's entrance, so at least one Chunk must be built before this
        // or the index throws. In Level-0 that point is (0, 1.5).
        var player = PlatformPlayer(manager.levelChunks[0].entrance.position);
        manager.player = player.transform;
        Go("Controls", null, typeof(StackedControllers));
        var gameManager = Go("GameManager", null, typeof(GameManager));
        gameManager.tag = "GameManager";
        gameManager.GetComponent<GameManager>().player = player;

        var camera = MainCamera("FADE", "PLATFORMING", "DRAWING");
        // The camera starts 2 units above the player and 20 units back along z.
        camera.transform.position = player.transform.position + new Vector3(0f, 2f, -20f);
        camera.GetComponent<GameCamera>().target = player.transform;
        var mapCamera = Go("MapCamera", Go("Map").transform).AddComponent<Camera>();
        // The map camera ends up at world (47, 10). A half-height of 34 and the 16:9 texture give
        // a half-width of about 60.4. It therefore sees x -13.4 to 107.4 and y -24 to 44, all of
        // both levels (x -11 to 106).
        mapCamera.transform.parent.position = new Vector3(47f, 0f, 0f);
        mapCamera.orthographic = true;
        mapCamera.orthographicSize = 34f;
        // Only the "Map" layer is drawn, so just the icons Art puts on that layer appear.
        mapCamera.cullingMask = 1 << LayerMask.NameToLayer("Map");
        // Depth 0 means no depth buffer; only flat icons are drawn.
        mapCamera.targetTexture = new RenderTexture(1280, 720, 0);
        mapCamera.transform.localPosition = new Vector3(0f, 10f, -30f);

        var canvas = Canvas("Canvas").transform;
        MapPanel(canvas, manager, mapCamera);
        PowersPanel(canvas, manager);
        AddBattle(canvas, camera.GetComponent<Camera>());
        PersistentUILoader();
        DescribeLevels();
        return canvas;
    }

    static Player PlatformPlayer(Vector3 at)
    {
        var go = Go("Player", null, typeof(CharacterController), typeof(SpineAnimationPlayer), typeof(SpineAvatar));
        go.tag = "Player";
        go.layer = LayerMask.NameToLayer("Player");
        go.transform.position = at;
        var player = go.AddComponent<Player>();
        player.moveSet = Resources.Load<PlayerMovementSet>("Platformer/PlayerMovementSet");
        var animations = new[] { ("Idle", 1f), ("Run", 0.6f), ("Jump", 0.5f), ("Fall", 0.5f), ("Land", 0.3f), ("Sleep", 1f), ("Wake Up", 1f) };
        Set(player, "gallanixSkeletonAnimation", Skeleton("Gallanix", go.transform, animations));
        Set(player, "pegasusSkeletonAnimation", Skeleton("Pegasus", go.transform, animations));
        Art("MapIcon", go.transform, "Sprites/Map/Player", LayerMask.NameToLayer("Map"));

        // The tongue: a sensor finds targets ("Enemy", "IngredientBubble"); the holder turns to the nearest and the
        // tongue (tag "Tongue", a Damager) stretches along it to maxDistance. Each trigger has its own kinematic body.
        var weapon = Go("Weapon", go.transform).AddComponent<TongueWeapon>();
        weapon.attackRate = 0.4f;
        weapon.maxDistance = 4f;
        var sensor = Go("Sensor", weapon.transform, typeof(SphereCollider), typeof(Rigidbody), typeof(TongueWeaponTrigger));
        // Radius 4 matches maxDistance, so whatever the sensor finds lies within the tongue's
        // reach.
        sensor.GetComponent<SphereCollider>().radius = 4f;
        sensor.GetComponent<SphereCollider>().isTrigger = true;
        sensor.GetComponent<Rigidbody>().isKinematic = true;
        weapon.weaponRotationHolder = Go("TongueHolder", weapon.transform);
        weapon.weaponRotationHolder.transform.localEulerAngles = new Vector3(0f, 90f, 0f);
        weapon.tongue = Go("Tongue", weapon.weaponRotationHolder.transform, typeof(BoxCollider), typeof(Rigidbody), typeof(Damager));
        weapon.tongue.tag = "Tongue";
        // The holder turns 90° about y and the tongue turns back by -90°. At rest the tongue
        // therefore lies along the weapon's own x, while the holder is what rotates toward a
        // target.
        weapon.tongue.transform.localEulerAngles = new Vector3(0f, -90f, 0f);
        var box = weapon.tongue.GetComponent<BoxCollider>();
        // A centre at 0.5 with length 1 puts the box's near end at the holder and its far end 1
        // unit out.
        box.center = new Vector3(0.5f, 0f, 0f);
        box.size = new Vector3(1f, 0.4f, 0.4f);
        box.isTrigger = true;
        weapon.tongue.GetComponent<Rigidbody>().isKinematic = true;
        weapon.damager = weapon.tongue.GetComponent<Damager>();
        weapon.damager.damage = 1;
        player.weapon = weapon;
        return player;
    }

    static SkeletonAnimation Skeleton(string name, Transform parent, (string name, float seconds)[] animations)
    {
        var skeleton = Go(name, parent).AddComponent<SkeletonAnimation>();
        skeleton.skeletonDataAsset = SkeletonData(name, animations);
        return skeleton;
    }

    // The map button opens the full-screen map: the map camera's picture of the icons on the "Map" layer, the whole
    // level in view from the middle, a drag pans it.
    static void MapPanel(Transform canvas, LevelChunksManager manager, Camera mapCamera)
    {
        var panel = Panel("MapPanel", canvas).gameObject.AddComponent<MapPanel>();
        var map = Ui("FullScreenMap", panel.transform, 0f, 0f, 1280f, 720f).gameObject;
        map.AddComponent<RawImage>().texture = mapCamera.targetTexture;
        // The map starts hidden. Its close button is a child of the map, so it shows and hides
        // along with it.
        map.SetActive(false);
        Button("MapButton", panel.transform, "Map", panel.OpenMap, -560f, 300f, 120f, 60f);
        Button("CloseMapButton", map.transform, "X", panel.CloseMap, 580f, 300f, 60f, 60f);
        Set(panel, "_fullScreenMap", map);
        Set(panel, "_mapCamera", mapCamera.transform);
        Set(panel, "_mapLeftBoundrie", new Vector2(30f, 5f));
        Set(panel, "_mapRightBoundrie", new Vector2(65f, 15f));
        Set(panel, "_scrollSpeed", 1f);
        Set(panel, "_chunksManager", manager);
        Set(panel, "_iconsPanelRect", Ui("Icons", panel.transform, -560f, 120f, 120f, 200f));
        Set(panel, "_showTime", 0.3f);
    }

    // Each power: its button (uses one; its count on the holder, its time on the fill) and a buy button with the price.
    static void PowersPanel(Transform canvas, LevelChunksManager manager)
    {
        var panel = Panel("PowersPanel", canvas).gameObject.AddComponent<PowersPanel>();
        Set(panel, "_chunkManager", manager);
        Set(panel, "_iconsPanelRect", Ui("Icons", panel.transform, 560f, 0f, 120f, 400f));
        Set(panel, "_showTime", 0.3f);
        var powers = new (string name, string product, int price, float seconds, UnityAction use, UnityAction buy)[]
        {
            ("Pegasus", "Products/PR_10", 3, 20f, panel.ActivatePegasus, panel.BuyPegasus),
            ("Teleporter", "Products/PR_11", 5, 1f, panel.ActivateTeleporter, panel.BuyTeleporter),
            ("EmojiMultiplier", "Products/PR_12", 5, 30f, panel.ActivateEmojiMultiplier, panel.BuyEmojiMultiplier),
        };
        for (int i = 0; i < powers.Length; i++)
        {
            var (name, product, price, seconds, use, buy) = powers[i];
            // The buttons stack downward 120 apart, at y 150, 30 and -90.
            float y = 150f - 120f * i;
            var button = Button(name + "Button", panel.transform, null, use, 580f, y, 100f, 100f);
            var holder = Image("AmountHolder", button.transform, 35f, -35f, 40f, 40f);
            var fill = Image("Fill", button.transform, 0f, 0f, 100f, 100f, "Sprites/Platformer/PowerFill");
            // The fill starts empty.
            fill.fillAmount = 0f;
            var buying = Button("Buy" + name + "Button", panel.transform, "Buy", buy, 450f, y, 120f, 50f);
            // The field names are built from the power's name ("_pPegasusFill",
            // "_pTeleporterPrice", and so on), so each name in the table must match the panel's
            // fields exactly.
            Set(panel, "_p" + name + "ProductData", Resources.Load<ProductData>(product));
            Set(panel, "_p" + name + "AmountIndicator", Label("Amount", holder.transform, "", 0f, 0f, 40f, 40f));
            Set(panel, "_p" + name + "PriceTag", Label("Price", buying.transform, "", 0f, -40f, 120f, 30f));
            Set(panel, "_p" + name + "AmountHolder", holder);
            Set(panel, "_p" + name + "Fill", fill);
            Set(panel, "_p" + name + "RunTime", seconds);
            Set(panel, "_p" + name + "Price", price);
        }
        // This button is found by the name the loop gave it ("Teleporter" + "Button"), so it must
        // come after the loop and depends on that entry's name.
        Set(panel, "_pteleporterButton", panel.transform.Find("TeleporterButton").GetComponent<Button>());
    }

    // The prefabs of the level's monsters (pooled by its spawner; grow when spawned, start the battle).
    [PrefabBuilder(MonsterPrefabPath + "M_01")]
    public static GameObject PlatformMonster() => PlatformMonster("M_01");

    [PrefabBuilder(MonsterPrefabPath + "M_01_CHS")]
    public static GameObject PlatformMonsterGallanixStarts() => PlatformMonster("M_01_CHS");

    static GameObject PlatformMonster(string id)
    {
        var go = Go(id, null, typeof(PooledObject), typeof(SpineAnimationPlayer), typeof(PlaformingCharacter));
        go.GetComponent<PlaformingCharacter>().monsterData = Resources.Load<MonsterData>("Monsters/" + id);
        Skeleton("Skeleton", go.transform, new[] { ("Idle", 1f), ("Grow", 1f) });
        return go;
    }

    // A floating bubble with an ingredient: the player or the tongue collects it (tag "IngredientBubble").
    [PrefabBuilder("Platformer/IngredientBubble")]
    public static GameObject IngredientBubble()
    {
        var go = Go("IngredientBubble", null, typeof(PooledObject), typeof(SphereCollider), typeof(Rigidbody), typeof(IngredientBubble));
        go.tag = "IngredientBubble";
        go.GetComponent<SphereCollider>().isTrigger = true;
        // With no gravity, the bubble floats instead of falling.
        go.GetComponent<Rigidbody>().useGravity = false;
        var bubble = go.GetComponent<IngredientBubble>();
        bubble.ingredientSpriteRenderer = Art("Ingredient", go.transform, null);
        bubble.bubbleSpriteRenderer = Art("Bubble", go.transform, "Sprites/Platformer/Bubble");
        bubble.amplitudeMinX = bubble.amplitudeMinY = 0.1f;
        bubble.amplitudeMaxX = bubble.amplitudeMaxY = 0.3f;
        bubble.angleSpeedMinX = bubble.angleSpeedMinY = 60f;
        bubble.angleSpeedMaxX = bubble.angleSpeedMaxY = 120f;
        bubble.amplitudeAngleSpeedMaxX = bubble.amplitudeAngleSpeedMaxY = 30f;
        // A bubble despawns between 10 and 12 seconds.
        bubble.minDespawnTime = 10f;
        bubble.maxDespawnTime = 12f;
        bubble.bubblePopEffect = Resources.Load<PooledObject>("Platformer/BubblePop");
        bubble.collectedIngredientPObj = Resources.Load<PooledObject>("Platformer/CollectedIngredient");
        return go;
    }

    [PrefabBuilder("Platformer/BubblePop")]
    public static GameObject BubblePop() => Go("BubblePop", null, typeof(PooledObject));

    // The ingredient that flies from a collected bubble to the top bar's mixer icon.
    [PrefabBuilder("Platformer/CollectedIngredient")]
    public static GameObject CollectedIngredient()
    {
        var image = Image("CollectedIngredient", null, 0f, 0f, 60f, 60f);
        image.gameObject.AddComponent<PooledObject>();
        image.gameObject.AddComponent<CollectedIngredient>().sprite = image;
        return image.gameObject;
    }

    // `show` in a level: the player's place and state, the place of a moving platform, a walking monster or a ghost, a
    // map's picture (the icons its camera sees), signs, dead monsters.
    static void DescribeLevels()
    {
        Describe(g =>
        {
            var player = g.GetComponent<Player>();
            if (player != null)
            {
                var controller = g.GetComponent<CharacterController>();
                var animation = g.GetComponent<SpineAnimationPlayer>().currentAnimationName;
                // Facing is read from the y rotation, where anything above 90° counts as left.
                var state = (g.transform.eulerAngles.y > 90f ? "left, " : "right, ") + (controller.isGrounded ? "on the ground" : "in the air")
                    + (g.transform.parent != null ? " on " + g.transform.parent.name : "");
                return Invariant($"at ({g.transform.position.x:0.0}, {g.transform.position.y:0.0}) facing {state}, \"{animation}\"");
            }
            var picture = g.GetComponent<RawImage>();
            // The map picture is recognised by the camera that renders into the same texture. Any
            // other RawImage has no such camera and falls through.
            var camera = picture == null || picture.texture == null ? null : UnityEngine.Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.targetTexture == picture.texture);
            if (camera != null)
            {
                var seen = UnityEngine.Object.FindObjectsOfType<SpriteRenderer>()
                    .Where(r => r.enabled && r.sprite != null && (camera.cullingMask & (1 << r.gameObject.layer)) != 0)
                    .Select(r => (r, v: camera.WorldToViewportPoint(r.transform.position)))
                    .Where(s => s.v.x >= 0f && s.v.x <= 1f && s.v.y >= 0f && s.v.y <= 1f)
                    .Select(s => Invariant($"{s.r.sprite.name}{(s.r.color == Color.black ? " (black)" : "")} at ({s.r.transform.position.x:0}, {s.r.transform.position.y:0})"));
                return "[map: " + string.Join("; ", seen) + "]";
            }
            var sign = g.GetComponent<TextMesh>();
            if (sign != null)
            {
                return "\"" + sign.text + "\"";
            }
            var place = g.CompareTag("Platform") || g.GetComponent<GameActor>() != null || g.GetComponent<GameGhost>() != null
                ? Invariant($"at ({g.transform.position.x:0.0}, {g.transform.position.y:0.0}) ") : "";
            var killable = g.GetComponent<Killable>();
            // Trim drops the place's trailing space when the object is not dead, and leaves an
            // empty string when there is nothing to say.
            return (place + (killable != null && killable.Dead ? "[dead]" : "")).Trim();
        });
    }

    /// <summary>
    /// The invariant culture keeps the decimal point a '.' whatever the machine's locale, so "0.0"
    /// prints "41.5" everywhere.
    /// </summary>
    static string Invariant(FormattableString text) => text.ToString(CultureInfo.InvariantCulture);
}
