using System;
using Gallanix.BattleSystem;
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
        string serverUrl;

        [SetUp]
        public void Start()
        {
            serverUrl = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
            Environment.SetEnvironmentVariable("GAME_SERVER_URL", "http://127.0.0.1:9/");   // nothing listens: offline
            EngineLoop.Reset();
        }

        [TearDown]
        public void End()
        {
            EngineLoop.Reset();
            Environment.SetEnvironmentVariable("GAME_SERVER_URL", serverUrl);
        }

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
            EngineLoop.Step();
        }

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
            Assert.That((Animation(player), player.transform.eulerAngles.y), Is.EqualTo(("Run", 0f)));
            Input.SetKey(KeyCode.RightArrow, false);
            float x = player.transform.position.x;
            EngineLoop.Run(0.5f);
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
            Assert.That((player.transform.position.y, Grounded(player)), Is.EqualTo((4f, true)));

            Assert.That(JumpTwice(player), Is.InRange(4.6f, 4.9f));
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

        [Test]
        public void RidesTheMovingPlatformAcrossTheGap()
        {
            var player = Load("Level-1");
            var platform = GameObject.Find("Platform").transform;
            EngineLoop.RunUntil(() => platform.position.x < 42f, 10f);
            Put(player, platform.position.x);
            Assert.That(player.transform.parent, Is.EqualTo(platform));
            EngineLoop.RunUntil(() => platform.position.x > 54f, 10f);
            Assert.That(player.transform.position.x, Is.EqualTo(platform.position.x).Within(0.1f));
            Hold(KeyCode.RightArrow, 1f);
            EngineLoop.Run(0.5f);
            Assert.That((player.transform.parent, player.transform.position.x > 56f, player.transform.position.y), Is.EqualTo(((Transform)null, true, 1f)));
        }

        // Level-0: the monster holds the door shut; one lick from within reach kills it and the door goes up.
        [Test]
        public void TongueKillsTheMonsterInReachAndTheTutorialDoorOpens()
        {
            var player = Load("Level-0");
            var monster = Find<Killable>("Emotimonster");
            var door = GameObject.Find("Door").transform;
            Put(player, 9f);
            Hold(KeyCode.X, 0.05f);
            EngineLoop.Run(0.5f);
            Assert.That(monster.Dead, Is.False, "out of reach");

            Put(player, 12f);
            Hold(KeyCode.X, 0.05f);
            EngineLoop.Run(2.5f);
            Assert.That((monster.Dead, door.position.y), Is.EqualTo((true, 12f)));
        }

        [Test]
        public void RunningThroughCoinsAddsThemToTheMoney()
        {
            var player = Load("Level-1");
            Hold(KeyCode.RightArrow, 2f);
            Assert.That(PlayerDataManager.Instance.CurrencyAmount, Is.EqualTo(5));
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
            Assert.That(PlayerPrefs.GetString("gallanix.savestate.-1"), Does.Contain("\"levelPicturesEnabled\":\"01\""));
        }

        // A touched checkpoint is kept for the scene; a fall into the gap brings the player back onto the ground by it,
        // asleep for a moment, then in control again.
        [Test]
        public void CheckpointIsRecordedAndAFallBringsThePlayerBackToIt()
        {
            var player = Load("Level-1");
            Put(player, 60f);
            var saved = SaveStateManager.Instance.PlayerSessionData.checkPointDict["Level-1"];
            Assert.That((saved.sceneName, saved.checkPointId), Is.EqualTo(("Level-1", 2)));

            Put(player, 48f, 3f);
            EngineLoop.RunUntil(() => player.wakingUp, 5f);
            Assert.That((player.transform.position.x, player.transform.position.y, player.canControl), Is.EqualTo((61f, 1f, false)));
            Assert.That(Animation(player), Is.EqualTo("Sleep"));
            EngineLoop.Run(3.5f);
            Assert.That((player.canControl, Animation(player)), Is.EqualTo((true, "Idle")));
        }

        // With no checkpoint of this scene (one of another scene does not count) the level starts at chunk 0's entrance.
        [Test]
        public void WithoutACheckpointOfTheSceneTheLevelStartsAtTheFirstChunk()
        {
            SaveStateManager.Instance.PlayerSessionData.checkPointDict["Level-0"] = new SaveStateManager.CheckpointInfo("Level-0", 0, 1);
            var player = Load("Level-1");
            Assert.That(player.transform.position, Is.EqualTo(new Vector3(0f, 1f, 0f)));
            SaveStateManager.Instance.PlayerSessionData.checkPointDict["Level-1"] = new SaveStateManager.CheckpointInfo("Level-1", 1, 2);
            player = Load("Level-1");
            EngineLoop.Run(1f);
            Assert.That((player.transform.position.x, player.transform.position.y), Is.EqualTo((61f, 1f)));
        }

        [Test]
        public void TheCupCarriesThePlayerToTheSecondChunk()
        {
            var player = Load("Level-1");
            Put(player, -7f);
            EngineLoop.Run(1.5f);
            Assert.That(player.transform.position.x, Is.EqualTo(63f).Within(0.5f));
        }

        // The end door: shut while the wall's monster is not captured; captured, walking up to it opens it.
        [Test]
        public void TheEndDoorOpensOnceItsMonsterIsCaptured()
        {
            var player = Load("Level-1");
            var door = GameObject.Find("LevelEndDoor/Door").transform;
            Assert.That(Find<TextMesh>("Sign").text, Does.StartWith("Capture"));
            Put(player, 88f);
            EngineLoop.Run(2.5f);
            Assert.That(door.position.y, Is.EqualTo(4f));

            PlayerDataManager.Instance.AddCapturedMonster(Resources.Load<MonsterData>("Monsters/M_01"));
            Put(player, 84f);
            Put(player, 88f);
            EngineLoop.Run(2.5f);
            Assert.That(door.position.y, Is.EqualTo(12f));
            Hold(KeyCode.RightArrow, 1.2f);
            Assert.That(player.transform.position.x, Is.GreaterThan(93f));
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
            Assert.That(Player.Instance.transform.position.x, Is.EqualTo(66f).Within(0.5f));
        }
    }
}
