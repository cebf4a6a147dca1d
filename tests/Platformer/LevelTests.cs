using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Gallanix;
using Gallanix.BattleSystem;
using Gallanix.LabSystem;
using Gallanix.ServerComms;
using Gallanix.PlatformSystem;
using NUnit.Framework;
using TelneRen.Spine;
using TelneRen.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Player = Gallanix.PlatformSystem.Player;

namespace Game.Tests.Platformer
{
    // The levels as their builders make them, played with the keys: arrows run, Space jumps, X licks.
    public class LevelTests
    {
        /// <summary>
        /// The caller's server URL is kept so TearDown can put it back after the tests point it
        /// elsewhere.
        /// </summary>
        string serverUrl;

        [SetUp]
        public void Start()
        {
            serverUrl = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
            Environment.SetEnvironmentVariable("GAME_SERVER_URL", "http://127.0.0.1:9/");   // nothing listens: offline
            EngineLoop.Reset();
            PlayerDataManager.Instance.SchoolYear = "1";   // as a login leaves it (the lab's shelf reads it)
        }

        [TearDown]
        public void End()
        {
            EngineLoop.Reset();
            Environment.SetEnvironmentVariable("GAME_SERVER_URL", serverUrl);
        }

        /// <summary>
        /// Half a second lets the scene's start-up place the player before the test reads
        /// Player.Instance.
        /// </summary>
        static Player Load(string scene)
        {
            SceneManager.LoadScene(scene);
            EngineLoop.Run(0.5f);
            return Player.Instance;
        }

        static void Hold(KeyCode key, float seconds)
        {
            Input.SetKey(key, true);
            EngineLoop.Run(seconds);
            Input.SetKey(key, false);
            // The extra step after the release lets the key-up be read before the caller
            // continues.
            EngineLoop.Step();
        }

        /// <summary>
        /// y 1 is standing height on the ground, where the level starts and where checkpoints put
        /// the player. The 0.1 s lets the player settle or be picked up by what is under it.
        /// </summary>
        static void Put(Player player, float x, float y = 1f)
        {
            player.transform.position = new Vector3(x, y, 0f);
            EngineLoop.Run(0.1f);
        }

        static T Find<T>(string name) where T : Component => GameObject.Find(name).GetComponent<T>();
        static string Animation(Player player) => player.GetComponent<SpineAnimationPlayer>().currentAnimationName;
        static bool Grounded(Player player) => player.GetComponent<CharacterController>().isGrounded;

        [Test]
        public void RunsRightAndLeftFacingTheWayAndGlidesToAStop()
        {
            var player = Load("Level-1");
            Assert.That((player.transform.position.x, Grounded(player), Animation(player)), Is.EqualTo((0f, true, "Idle")));

            Input.SetKey(KeyCode.RightArrow, true);
            EngineLoop.Run(1f);
            // Facing right is a y rotation of 0; facing left is 180.
            Assert.That((Animation(player), player.transform.eulerAngles.y), Is.EqualTo(("Run", 0f)));
            Input.SetKey(KeyCode.RightArrow, false);
            float x = player.transform.position.x;
            EngineLoop.Run(0.5f);
            // The player is still gaining x after the key is let go, which is the glide; the whole
            // run ends between 5 and 9.
            Assert.That(player.transform.position.x, Is.InRange(5f, 9f).And.GreaterThan(x));

            Hold(KeyCode.LeftArrow, 0.6f);
            Assert.That(player.transform.eulerAngles.y, Is.EqualTo(180f).Within(0.01f));
            EngineLoop.Run(0.5f);
            Assert.That(player.transform.position.x, Is.LessThan(x));
        }

        // From under a one-way platform the jump goes up through it and lands on its top; on the ground again a jump
        // pressed near the top of the flight does nothing, unless the Pegasus power is on.
        [Test]
        public void JumpsThroughAOneWayPlatformAndJumpsAgainInTheAirOnlyWithPegasus()
        {
            var player = Load("Level-1");
            Put(player, 18f);
            Hold(KeyCode.Space, 0.05f);
            EngineLoop.Run(1f);
            // At x 18 the platform top is at y 4.
            Assert.That((player.transform.position.y, Grounded(player)), Is.EqualTo((4f, true)));

            Assert.That(JumpTwice(player), Is.InRange(4.6f, 4.9f));
            // Pegasus costs 3 coins here, so 3 coins leave 0.
            PlayerDataManager.Instance.CurrencyAmount = 3;
            GameObject.Find("BuyPegasusButton").GetComponent<Button>().onClick.Invoke();
            GameObject.Find("PegasusButton").GetComponent<Button>().onClick.Invoke();
            Assert.That((PowersPanel.Instance.pPegasusActive, PlayerDataManager.Instance.CurrencyAmount), Is.EqualTo((true, 0)));
            Assert.That(JumpTwice(player), Is.GreaterThan(6.5f));
        }

        // The highest the player gets with a jump and a second press 0.35 s into it, on flat ground.
        static float JumpTwice(Player player)
        {
            Put(player, 30f);
            Hold(KeyCode.Space, 0.05f);
            EngineLoop.Run(0.3f);
            Hold(KeyCode.Space, 0.05f);
            float top = 0f;
            for (int i = 0; i < 150; i++, EngineLoop.Step()) top = Mathf.Max(top, player.transform.position.y);
            return top;
        }

        // Landing without moving plays the landing sound through the "Land" animation.
        [Test]
        public void TheLandingSoundPlaysWhileTheLandAnimationDoes()
        {
            var player = Load("Level-1");
            Hold(KeyCode.Space, 0.05f);
            // This is bounded to 3 s; the extra 0.1 s checks that the sound is still playing into
            // the animation.
            EngineLoop.RunUntil(() => Animation(player) == "Land", 3f);
            EngineLoop.Run(0.1f);
            Assert.That((Animation(player), player.CachedAudioSource.isPlaying), Is.EqualTo(("Land", true)));
        }

        [Test]
        public void RidesTheMovingPlatformAcrossTheGap()
        {
            var player = Load("Level-1");
            var platform = GameObject.Find("Platform").transform;
            // The player is placed only once the platform is at the left end (x < 42), so the
            // whole ride lies ahead.
            EngineLoop.RunUntil(() => platform.position.x < 42f, 10f);
            Put(player, platform.position.x);
            Assert.That(player.transform.parent, Is.EqualTo(platform));
            EngineLoop.RunUntil(() => platform.position.x > 54f, 10f);
            Assert.That(player.transform.position.x, Is.EqualTo(platform.position.x).Within(0.1f));
            Hold(KeyCode.RightArrow, 1f);
            EngineLoop.Run(0.5f);
            // Running off the right end unparents the player, who stands at y 1 past x 56.
            Assert.That((player.transform.parent, player.transform.position.x > 56f, player.transform.position.y), Is.EqualTo(((Transform)null, true, 1f)));
        }

        // Level-0: the monster holds the door shut; one lick from within reach kills it and the door goes up.
        [Test]
        public void TongueKillsTheMonsterInReachAndTheTutorialDoorOpens()
        {
            var player = Load("Level-0");
            var monster = Find<Killable>("Emotimonster");
            var door = GameObject.Find("Door").transform;
            // At x 9 the monster is out of reach; at x 12 it is in reach. The door is at y 12 when
            // open.
            Put(player, 9f);
            Hold(KeyCode.X, 0.05f);
            EngineLoop.Run(0.5f);
            Assert.That(monster.Dead, Is.False, "out of reach");

            Put(player, 12f);
            Hold(KeyCode.X, 0.05f);
            EngineLoop.Run(2.5f);
            Assert.That((monster.Dead, door.position.y), Is.EqualTo((true, 12f)));
        }

        // The monster in the pit walks its path back and forth ("Walk"); killed by the tongue it stays where it is.
        [Test]
        public void TheWalkingMonsterWalksItsPathUntilTheTongueKillsIt()
        {
            var player = Load("Level-1");
            var walker = Find<GameActor>("WalkingMonster");
            var xs = new List<float>();
            // 14 samples, 1 s apart, must span both ends of the path, below 43 and above 52.
            for (int i = 0; i < 14; i++, EngineLoop.Run(1f)) xs.Add(walker.transform.position.x);
            Assert.That((xs.Min() < 43f, xs.Max() > 52f, walker.motionSet.animationTarget.currentAnimationName), Is.EqualTo((true, true, "Walk")));

            EngineLoop.RunUntil(() => walker.transform.position.x < 43f, 12f);
            Put(player, 40f);
            Hold(KeyCode.X, 0.05f);
            EngineLoop.Run(0.5f);
            // x is taken 0.5 s after the lick; 2 s later it must be unchanged.
            float x = walker.transform.position.x;
            EngineLoop.Run(2f);
            Assert.That((walker.GetComponent<Killable>().Dead, walker.transform.position.x), Is.EqualTo((true, x)));
        }

        // The ghost comes to the player (near from the start); once the player is more than 25 away it is back at its
        // path's first node.
        [Test]
        public void TheGhostFollowsThePlayerAndGoesBackToItsPath()
        {
            var player = Load("Level-1");
            var ghost = GameObject.Find("Ghost").transform;
            float far = Vector3.Distance(ghost.position, player.transform.position);
            EngineLoop.Run(3f);
            Assert.That(Vector3.Distance(ghost.position, player.transform.position), Is.LessThan(far - 3f));
            Put(player, 24f);
            Assert.That(Vector3.Distance(ghost.position, new Vector3(-8f, 9f, 0f)), Is.LessThan(0.2f), "at the first node, coming again");
        }

        // Over 100 away from its own path the walker takes the level's general path; at the general path's exit it
        // heads for the nearest node of its own (x 150), the ghost likewise.
        [Test]
        public void TheWalkingMonsterLeavesTheGeneralPathForItsOwn()
        {
            Load("Level-1");
            var walker = Find<GameActor>("WalkingMonster");
            // From x 45 the own path's nodes are 245 (-200) and 105 (150) away, both over 100, so
            // the walker takes the general path. Leaving it at 48 it heads for 150, so it passes
            // 50.
            Find<PathManager>("PathManager").stagePaths[0].path = new List<Vector3> { new Vector3(-200f, -1.5f, 0f), new Vector3(150f, -1.5f, 0f) };
            Find<PathManager>("PathManager").generalPath = new PathManager.ActorPath { path = new List<Vector3> { new Vector3(44f, -1.5f, 0f), new Vector3(48f, -1.5f, 0f) } };
            walker.transform.position = new Vector3(45f, -1.5f, 0f);
            walker.followingPath = true;
            EngineLoop.Run(5f);
            Assert.That(walker.transform.position.x, Is.GreaterThan(50f));
        }

        [Test]
        public void TheGhostLeavesTheGeneralPathForItsOwn()
        {
            Load("Level-1");
            var ghost = Find<GameGhost>("Ghost");
            // From (1, 60) the nodes are 201 and 149 away. Past the general exit at x 4 the ghost
            // heads for 150, so it passes 6.
            Find<PathManager>("PathManager").stagePaths[1].path = new List<Vector3> { new Vector3(-200f, 60f, 0f), new Vector3(150f, 60f, 0f) };
            Find<PathManager>("PathManager").generalPath = new PathManager.ActorPath { path = new List<Vector3> { new Vector3(0f, 60f, 0f), new Vector3(4f, 60f, 0f) } };
            ghost.transform.position = new Vector3(1f, 60f, 0f);
            ghost.followingPath = true;
            EngineLoop.Run(6f);
            Assert.That(ghost.transform.position.x, Is.GreaterThan(6f));
        }

        [Test]
        public void RunningThroughCoinsAddsThemToTheMoney()
        {
            var player = Load("Level-1");
            Hold(KeyCode.RightArrow, 2f);
            Assert.That(PlayerDataManager.Instance.CurrencyAmount, Is.EqualTo(5));
            Assert.That(Find<Text>("TopBar/CurrencyLabel").text, Is.EqualTo("5"));
        }

        // The killed monster bursts into three bubbles over it; touching them sends their ingredients to the mixer.
        [Test]
        public void IngredientBubblesFromAKilledMonsterAreCollected()
        {
            var player = Load("Level-1");
            Put(player, 12f);
            Hold(KeyCode.X, 0.05f);
            EngineLoop.Run(0.8f);
            Assert.That(UnityEngine.Object.FindObjectsOfType<IngredientBubble>().Length, Is.EqualTo(3));
            Put(player, 13f, 3.1f);
            EngineLoop.Run(1.5f);
            var ingredients = new[] { "IN_01", "IN_02", "IN_03" }.Select(id => PlayerDataManager.Instance.GetIngredientCount(Resources.Load<IngredientData>("Ingredients/" + id)));
            Assert.That(ingredients, Is.EqualTo(new[] { 1, 1, 1 }));
            Assert.That(UnityEngine.Object.FindObjectsOfType<IngredientBubble>(), Is.Empty);
        }

        // The token enables the level's pictures ("01" for Level-1) and saves: offline, locally and pending.
        [Test]
        public void TheDrawingTokenEnablesTheLevelsPicturesAndSaves()
        {
            var player = Load("Level-1");
            EngineLoop.Run(0.5f);
            Put(player, 22f);
            Assert.That(SaveStateManager.Instance.PlayerSessionData.levelPicturesEnabled, Is.EqualTo("01"));
            Assert.That(GameObject.Find("DrawingToken"), Is.Null);
            // No userId is set here, and the offline save lands under the key ending in -1.
            Assert.That(PlayerPrefs.GetString("gallanix.savestate.-1"), Does.Contain("\"levelPicturesEnabled\":\"01\""));
        }

        // With no checkpoint of this scene (one of another scene does not count) the level starts at chunk 0's entrance.
        [Test]
        public void WithoutACheckpointOfTheSceneTheLevelStartsAtTheFirstChunk()
        {
            // A Level-0 checkpoint must not move a Level-1 start from (0, 1).
            SaveStateManager.Instance.PlayerSessionData.checkPointDict["Level-0"] = new SaveStateManager.CheckpointInfo("Level-0", 0, 1);
            var player = Load("Level-1");
            Assert.That(player.transform.position, Is.EqualTo(new Vector3(0f, 1f, 0f)));
            // Checkpoint 1 of Level-1 puts the player at (61, 1), the same spot the lost battle
            // returns to.
            SaveStateManager.Instance.PlayerSessionData.checkPointDict["Level-1"] = new SaveStateManager.CheckpointInfo("Level-1", 1, 2);
            player = Load("Level-1");
            EngineLoop.Run(1f);
            Assert.That((player.transform.position.x, player.transform.position.y), Is.EqualTo((61f, 1f)));
        }

        // What the server keeps of the checkpoints (user_data.last_check_point) reads back as the same checkpoints.
        [Test]
        public void CheckpointsGoToTheServerAndComeBack()
        {
            var data = new SaveStateManager.SessionData();
            data.checkPointDict["Level-1"] = new SaveStateManager.CheckpointInfo("Level-1", 1, 2);
            var loaded = new SaveStateManager.SessionData();
            loaded.SetCheckpoints(ServerCommsManager.Instance.GetSessionJsonObject(data)["user_data"]["last_check_point"]);
            Assert.That(loaded.checkPointDict["Level-1"], Is.EqualTo(data.checkPointDict["Level-1"]));
        }

        // Moving the player to a chunk by its id tells the listeners (the checkpoints' current chunk) that chunk.
        [Test]
        public void MovingThePlayerToAChunkTellsItsId()
        {
            Load("Level-1");
            Find<LevelChunksManager>("LevelManager").MovePlayerToChunk(1);
            EngineLoop.Run(0.5f);
            Assert.That(Find<CheckPointsManager>("LevelManager").currentChunk, Is.EqualTo(1));
        }

        // Touching the monster starts the battle; lost, the player is back at the last checkpoint, the monster gone,
        // and the state sent to the server.
        [Test]
        public void TouchingTheMonsterStartsABattleAndTheLevelGoesOnAfterIt()
        {
            var posts = new List<string>();
            // Serve points GAME_SERVER_URL at the listener, and the using stops it at the end of
            // the test. userId 1 gives the state an owner to post.
            using var server = Serve(posts);
            SaveStateManager.Instance.PlayerSessionData.userId = 1;
            var player = Load("Level-1");
            var game = Find<GameManager>("GameManager");
            Put(player, 60f);
            Put(player, 69f);
            EngineLoop.RunUntil(() => GameObject.Find("BattleCanvas") != null, 5f);
            Assert.That((game.IsCurrentlyInBattle(), player.canControl), Is.EqualTo((true, false)));

            var battle = Find<Battle>("Battle");
            // The private playerLost flag is set by reflection to force a loss without playing the
            // battle.
            typeof(BattleManager).GetField("playerLost", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(battle.battleGameManager, true);
            battle.TransitionToPlatforming();
            EngineLoop.Run(6f);
            Assert.That((game.IsCurrentlyInBattle(), player.canControl, GameObject.Find("BattleCanvas")), Is.EqualTo((false, true, (GameObject)null)));
            Assert.That((player.transform.position.x, player.transform.position.y), Is.EqualTo((61f, 1f)));
            Assert.That(Find<PlataformerEnemySpawner>("EnemySpawner").enemySpawned, Is.False);
            // This is locked because the listener task appends to posts from another thread.
            lock (posts) Assert.That(posts.Any(p => p.StartsWith("/user/alldata") && p.Contains("Level-1")), Is.True);
        }

        // Leaving (quitting) offline keeps the state on the device, marked to go to the server later.
        [Test]
        public void LeavingTheLevelOfflineSavesOnTheDevice()
        {
            var player = Load("Level-1");
            // Offline must be detected before the quit, or the save would be sent instead of kept.
            EngineLoop.RunUntil(() => !ConnectivityManager.Instance.IsConnected(), 5f);
            Hold(KeyCode.RightArrow, 2f);
            SaveStateManager.Instance.OnApplicationQuitCleanup();
            var saved = JsonUtility.FromJson<SaveStateManager.SessionData>(PlayerPrefs.GetString("gallanix.savestate.-1"));
            saved.RestoreFromSerializable();
            // The 2 s run gives 5 coins and reaches checkpoint 1.
            Assert.That((saved.userData.totalMoney, saved.checkPointDict["Level-1"].checkPointId), Is.EqualTo((5, 1)));
            Assert.That(LocalAccountManager.Instance.PendingToServerSet, Does.Contain(-1));
        }

        // Level-0's pick-up gives one of each ingredient of the first mix the player has none of, shows the mixer's
        // tutorial and is gone.
        [Test]
        public void TheTutorialPickUpGivesOnlyTheMissingIngredientsAndShowsTheMixerTutorial()
        {
            var player = Load("Level-0");
            var ingredients = new[] { "IN_01", "IN_02" }.Select(id => Resources.Load<IngredientData>("Ingredients/" + id)).ToArray();
            // With two of IN_01 already held, the pick-up adds only IN_02, giving 2 and 1.
            PlayerDataManager.Instance.AddIngredient(ingredients[0], 2);
            Assert.That(Find<CanvasGroup>("MojiMixTutorialPanel").alpha, Is.EqualTo(0f));
            Put(player, 6.5f);
            EngineLoop.Run(0.5f);
            Assert.That(ingredients.Select(PlayerDataManager.Instance.GetIngredientCount), Is.EqualTo(new[] { 2, 1 }));
            Assert.That((Find<CanvasGroup>("MojiMixTutorialPanel").alpha, GameObject.Find("IngredientPickUp")), Is.EqualTo((1f, (GameObject)null)));
        }

        // Level-0's sign, on a mobile player, leaves the mobile hint on, the keyboard's off.
        [Test]
        public void TheTutorialSignShowsTheMobileHint()
        {
            Load("Level-0");
            Assert.That((Find<TextMesh>("MobileHint").text, GameObject.Find("KeyboardHint")), Is.EqualTo(("Slide to run, A jumps, B licks", (GameObject)null)));
        }

        // The tutorial's end loads Level-1 behind the loading screen.
        [Test]
        public void TheTutorialEndLoadsLevel1()
        {
            var player = Load("Level-0");
            GameObject.Find("Door").transform.position += Vector3.up * 8f;
            Put(player, 26f);
            EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "Level-1" && Player.Instance != player, 5f);
            EngineLoop.Run(1f);
            Assert.That(Player.Instance.transform.position, Is.EqualTo(new Vector3(0f, 1f, 0f)));
        }

        // A loopback server answering every request as a success; it keeps each request's path and body.
        static HttpListener Serve(List<string> posts)
        {
            // Port 0 makes the OS choose a free port; the socket is stopped so the HttpListener
            // can bind that port.
            var port = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            port.Start();
            var url = $"http://127.0.0.1:{((IPEndPoint)port.LocalEndpoint).Port}/";
            port.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            Environment.SetEnvironmentVariable("GAME_SERVER_URL", url);
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    var context = await listener.GetContextAsync();
                    // Each entry is the path, a space, then the body, which is what the battle
                    // test searches.
                    lock (posts) posts.Add(context.Request.Url.AbsolutePath + " " + new StreamReader(context.Request.InputStream).ReadToEnd());
                    // Every request gets the same body with "s" 0, whatever its path.
                    var reply = System.Text.Encoding.UTF8.GetBytes("{\"s\":0,\"products_lookup\":[]}");
                    context.Response.OutputStream.Write(reply, 0, reply.Length);
                    context.Response.Close();
                }
            });
            return listener;
        }

        [Test]
        public void TheCupCarriesThePlayerToTheSecondChunk()
        {
            var player = Load("Level-1");
            // From x -7 the cup carries the player to about 63 within 1.5 s.
            Put(player, -7f);
            EngineLoop.Run(1.5f);
            Assert.That(player.transform.position.x, Is.EqualTo(63f).Within(0.5f));
        }

        // The end door: shut while the wall's monster is not captured; captured, walking up to it opens it, and the cup
        // behind it goes to the main menu.
        [Test]
        public void TheEndDoorOpensOnceItsMonsterIsCaptured()
        {
            var player = Load("Level-1");
            var door = GameObject.Find("LevelEndDoor/Door").transform;
            Assert.That(Find<TextMesh>("Sign").text, Does.StartWith("Capture"));
            Put(player, 88f);
            EngineLoop.Run(2.5f);
            // The door is shut at y 4 and open at 12.
            Assert.That(door.position.y, Is.EqualTo(4f));

            PlayerDataManager.Instance.AddCapturedMonster(Resources.Load<MonsterData>("Monsters/M_01"));
            // Stepping back to 84 first makes reaching 88 a new approach to the door.
            Put(player, 84f);
            Put(player, 88f);
            EngineLoop.Run(2.5f);
            Assert.That(door.position.y, Is.EqualTo(12f));
            Find<GameManager>("GameManager").BackToPlataforming();   // as 5 s after the battle that captured it
            Assert.That(Find<TextMesh>("Sign").text, Does.StartWith("You captured all"));
            Hold(KeyCode.RightArrow, 2.5f);
            Assert.That(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu", 5f), Is.True, "the cup behind the door");
        }

        // The sign counts the wall's monsters only: another monster captured leaves it asking for the wall's.
        [Test]
        public void TheEndDoorSignCountsOnlyTheWallsMonsters()
        {
            PlayerDataManager.Instance.AddCapturedMonster(Resources.Load<MonsterData>("Monsters/M_02"));
            Load("Level-1");
            Assert.That(Find<TextMesh>("Sign").text, Does.StartWith("Capture"));
        }

        // The map shows the player's and the monster's icons (black: not captured yet); all chunks are on while open.
        [Test]
        public void TheMapShowsThePlayerAndTheMonster()
        {
            Load("Level-1");
            GameObject.Find("MapButton").GetComponent<Button>().onClick.Invoke();
            var map = GameObject.Find("FullScreenMap");
            Assert.That(string.Concat(PlayerHooks.Describers.ConvertAll(d => d(map))), Is.EqualTo("[map: M_01 (black) at (70, 2); Player at (0, 1)]"));
            GameObject.Find("CloseMapButton").GetComponent<Button>().onClick.Invoke();
            Assert.That(GameObject.Find("FullScreenMap"), Is.Null);
        }

        // A power is bought only with enough coins; using one takes it from the stock.
        [Test]
        public void PowersAreBoughtWithCoinsAndUsed()
        {
            Load("Level-1");
            var teleporter = Resources.Load<ProductData>("Products/PR_11");
            // 4 coins are not enough and buy nothing; 5 buy one teleporter and leave 0.
            PlayerDataManager.Instance.CurrencyAmount = 4;
            GameObject.Find("BuyTeleporterButton").GetComponent<Button>().onClick.Invoke();
            Assert.That(PlayerDataManager.Instance.GetProductCount(teleporter), Is.EqualTo(0));
            PlayerDataManager.Instance.CurrencyAmount = 5;
            GameObject.Find("BuyTeleporterButton").GetComponent<Button>().onClick.Invoke();
            Assert.That((PlayerDataManager.Instance.GetProductCount(teleporter), PlayerDataManager.Instance.CurrencyAmount), Is.EqualTo((1, 0)));
            Assert.That(Find<Text>("TeleporterButton/AmountHolder/Amount").text, Is.EqualTo("x1"));

            GameObject.Find("TeleporterButton").GetComponent<Button>().onClick.Invoke();
            EngineLoop.Run(1.5f);
            Assert.That(PlayerDataManager.Instance.GetProductCount(teleporter), Is.EqualTo(0));
            // The teleporter lands next to the monster, about x 66.
            Assert.That(Player.Instance.transform.position.x, Is.EqualTo(66f).Within(0.5f));
        }

        // With the monster away (it ran, not back yet) the teleporter has nowhere to go and keeps its charge.
        [Test]
        public void TheTeleporterKeepsItsChargeWhileNoMonsterIsOut()
        {
            var player = Load("Level-1");
            var teleporter = Resources.Load<ProductData>("Products/PR_11");
            PlayerDataManager.Instance.AddProduct(teleporter, 1);
            // While the monster is despawned for 40 s, the teleporter has no target, so the count
            // stays 1 and x stays 0.
            Find<PlataformerEnemySpawner>("EnemySpawner").TimedDespawn(40f);
            GameObject.Find("TeleporterButton").GetComponent<Button>().onClick.Invoke();
            EngineLoop.Run(1.5f);
            Assert.That((PlayerDataManager.Instance.GetProductCount(teleporter), player.transform.position.x), Is.EqualTo((1, 0f)));
        }
    }
}
