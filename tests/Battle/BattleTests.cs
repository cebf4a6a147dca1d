using System;
using System.Linq;
using Gallanix;
using Gallanix.BattleSystem;
using Gallanix.PlatformSystem;
using Gallanix.ServerComms;
using NUnit.Framework;
using TelneRen.Gameplay;
using TelneRen.Spine;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;
using BattleScreen = Gallanix.BattleSystem.Battle;
using Object = UnityEngine.Object;
using Player = Gallanix.PlatformSystem.Player;

namespace Game.Tests.Battles
{
    // Battles in Level-1 as its builders make them: the level's monster (or GameManager.SwitchToBattle with another monster
    // of the data) starts them; the player picks products by clicking their emojis in the tray; the panels' buttons end them.
    public class BattleTests
    {
        string serverUrl;
        float frameStep;

        [SetUp]
        public void Start()
        {
            serverUrl = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
            // Port 9 on loopback has no listener here, so every request fails and the game runs
            // offline unless a test starts GameServerFixture; End puts the old value back, even
            // when it was unset.
            Environment.SetEnvironmentVariable("GAME_SERVER_URL", "http://127.0.0.1:9/");   // nothing listens: offline
            frameStep = EngineLoop.FrameStep;
            // Tests wait in game seconds, so at 0.1 s a frame Run(0.5f) is 5 frames; the old step
            // is saved first and put back in End.
            EngineLoop.FrameStep = 1f / 10f;
            // Reset runs both here and in End so that each test begins from a reset loop.
            EngineLoop.Reset();
        }

        [TearDown]
        public void End()
        {
            EngineLoop.Reset();
            EngineLoop.FrameStep = frameStep;
            Environment.SetEnvironmentVariable("GAME_SERVER_URL", serverUrl);
        }

        // Level-1 with the given products in the player's inventory.
        static BattleManager Load(params string[] products)
        {
            SceneManager.LoadScene("Level-1");
            // Half a second lets the scene's objects start before products are added and Battle is
            // looked up.
            EngineLoop.Run(0.5f);
            foreach (var product in products)
            {
                // One per id, so a repeated id gives that count: two "PR_02" give 2, and 1 after a
                // pick.
                PlayerDataManager.Instance.AddProduct(Product(product), 1);
            }
            return GameObject.Find("Battle").GetComponent<BattleScreen>().battleGameManager;
        }

        static ProductData Product(string id) => Resources.Load<ProductData>("Products/" + id);
        static PlataformerEnemySpawner Spawner => Object.FindObjectOfType<PlataformerEnemySpawner>();
        static GameManager Game => GameObject.FindWithTag("GameManager").GetComponent<GameManager>();

        static void Fight(string monster)
        {
            Game.SwitchToBattle(Resources.Load<MonsterData>("Monsters/" + monster), Spawner);
        }

        // Waits for the tray to be up, clicks the product's emoji, waits for the tray to go down; returns the monster's move
        // in its bubble when the tray came up, or null if the battle ended first.
        static string Play(BattleManager battle, string product)
        {
            var tray = battle.battlePanel.emojiSelectionArea;
            // This is a Func so that each frame looks at the tray's current emojis. With two of
            // the same product, FirstOrDefault takes the first.
            Func<Emoji> emoji = () => tray.emojiDisplay.GetComponentsInChildren<Emoji>().FirstOrDefault(e => e.productData.ID == product);
            // && binds tighter than ||, so this waits for (tray up with the emoji) or an ending.
            // The second Ended check returns null when the wait stopped because the battle ended
            // rather than for the tray.
            if (!EngineLoop.RunUntil(() => Up(tray) && emoji() != null || Ended(battle) != null, 40f) || Ended(battle) != null)
            {
                return null;
            }
            // This is read before the click because the monster's answer then replaces what its
            // bubble shows. It is null when the bubble holds no emoji.
            var said = battle.battlePanel.enemySpeechBubble.GetComponentInChildren<Emoji>()?.productData.ID;
            // The hook answers "clicked " plus the object's name. A clone's name shows that an
            // emoji built in the tray was hit.
            Assert.That(PlayerHooks.Commands["click"](emoji().gameObject, new string[0]), Is.EqualTo("clicked Emoji(Clone)"));
            // The result is not checked. If the tray stays up after 5 s, the next Play still waits
            // for it.
            EngineLoop.RunUntil(() => !Up(tray), 5f);
            return said;
        }

        /// <summary>
        /// The tray counts as up once its anchored y is above -1; while hidden or sliding it sits
        /// lower.
        /// </summary>
        static bool Up(EmojiSelectionArea tray) => ((RectTransform)tray.transform).anchoredPosition.y > -1f;

        // The panel whose continue button is showing: "won", "lost", "monster ran", "player ran"; null while the battle goes on.
        static string Ended(BattleManager battle)
        {
            var panel = battle.battlePanel;
            if (panel.battleWonPanel.resetButton.activeSelf) return "won";
            if (panel.battleLostPanel.resetButton.activeSelf) return "lost";
            // Both runs share this panel; the player's banner tells them apart.
            if (panel.ranAwayPanel.resetButton.activeSelf) return panel.ranAwayPanel.playerBanner.gameObject.activeSelf ? "player ran" : "monster ran";
            return null;
        }

        static string Finish(BattleManager battle)
        {
            // This returns null if nothing ends within 60 s.
            EngineLoop.RunUntil(() => Ended(battle) != null, 60f);
            return Ended(battle);
        }

        static void Continue(BattleManager battle, string panel)
        {
            // GameObject.Find sees only active objects, so the button must be showing. The extra 6
            // s cover the way back to the level, which takes 5 s offline.
            Assert.That(PlayerHooks.Commands["click"](GameObject.Find("BattlePanel/" + panel + "/ContinueButton"), new string[0]), Is.EqualTo("clicked ContinueButton"));
            EngineLoop.Run(6f);
        }

        /// <summary>
        /// This is the animation playing on track 0.
        /// </summary>
        static string Animation(SpineAnimationPlayer player) => player.GetComponentInChildren<Spine.Unity.SkeletonGraphic>().AnimationState.GetCurrent(0).Animation.Name;

        // Walking into the level's monster grows it and switches to the battle: the BATTLE transition, the battle screen
        // with Gallanix and Alux (names, bars at 0, idle), the monster's first move, the player's products in the tray.
        [Test]
        public void TouchingTheLevelsMonsterStartsTheBattle()
        {
            var battle = Load("PR_02", "PR_02");
            Player.Instance.transform.position = new Vector3(70f, 1.5f, 0f);
            EngineLoop.Run(2.5f);
            Assert.That(Object.FindObjectOfType<GameCamera>().cameraTransition.id, Is.EqualTo("BATTLE"));
            Assert.That(Player.Instance.canControl, Is.False);
            EngineLoop.RunUntil(() => battle.gameObject.activeInHierarchy, 10f);
            var panel = battle.battlePanel;
            Assert.That(panel.playerCharacterInfo.characterNameLabel.text, Is.EqualTo("Gallanix"));
            Assert.That(panel.enemyCharacterInfo.characterNameLabel.text, Is.EqualTo(Resources.Load<MonsterData>("Monsters/M_01").GetName()));
            Assert.That(panel.enemySpineHolder.transform.GetChild(0).name, Is.EqualTo("Alux(Clone)"));
            Assert.That(Animation(panel.enemySpineHolder.GetComponentInChildren<SpineAnimationPlayer>()), Is.EqualTo("Idle"));
            Assert.That(Animation(panel.playerSpineAnimator), Is.EqualTo("Idle"));
            Assert.That(panel.playerCharacterInfo.characterPowerSlider.value, Is.EqualTo(0f));

            EngineLoop.RunUntil(() => Up(panel.emojiSelectionArea), 15f);
            Assert.That(panel.enemySpeechBubble.GetComponentInChildren<Emoji>().productData.ID, Is.EqualTo("PR_E_84"), "its lowest move first");
            var offered = panel.emojiSelectionArea.emojiDisplay.GetComponentsInChildren<Emoji>().Select(e => e.productData.ID);
            Assert.That(offered, Is.EqualTo(new[] { "PR_10", "PR_48", "PR_02", "PR_02" }), "infinite in Level-1 first, then the inventory");
        }

        // A pick uses up the product (not an infinite one); the monster answers (after Enable its move is upgraded:
        // Alux's medium one); both bars move (shown at 90% until full).
        [Test]
        public void APickUsesTheProductAndBothBarsMove()
        {
            var battle = Load("PR_02", "PR_02");
            Fight("M_01");
            Assert.That(Play(battle, "PR_02"), Is.EqualTo("PR_E_84"));
            Assert.That(PlayerDataManager.Instance.GetProductCount(Product("PR_02")), Is.EqualTo(1));
            Assert.That(Play(battle, "PR_10"), Is.EqualTo("PR_E_87"));
            Assert.That(PlayerDataManager.Instance.GetProductCount(Product("PR_10")), Is.EqualTo(0), "infinite in Level-1");
            Assert.That((battle.player.GetCurrentEnergy(), battle.enemy.GetCurrentEnergy()), Is.EqualTo((20f, 30f)));
            // The bar shows 90% of the share: 20 of 60 gives 0.3 and 30 of 60 gives 0.45.
            Assert.That(battle.battlePanel.playerCharacterInfo.characterPowerSlider.value, Is.EqualTo(20f / 60f * 0.9f).Within(1e-4));
            Assert.That(battle.battlePanel.enemyCharacterInfo.characterPowerSlider.value, Is.EqualTo(30f / 60f * 0.9f).Within(1e-4));
        }

        // The monster's random moves: after its opener, each of its (and its lower-level kin's) moves once before any repeats.
        [Test]
        public void TheMonstersRandomMovesDoNotRepeat()
        {
            var battle = Load(Enumerable.Repeat("PR_04", 5).ToArray());
            Fight("M_05");
            var moves = Enumerable.Range(0, 5).Select(i => Play(battle, "PR_04")).ToList();
            Assert.That(moves[0], Is.EqualTo("PR_E_107"));
            // Order is random, so only the set is compared.
            Assert.That(moves.Skip(1), Is.EquivalentTo(new[] { "PR_E_84", "PR_E_85", "PR_E_87", "PR_E_109" }));
        }

        // A good monster above level 1 has no lower levels' moves: after its first, it plays its other one.
        [Test]
        public void AGoodMonsterAboveLevelOnePlaysItsOwnMoves()
        {
            var battle = Load();
            // The copy keeps the level change off the loaded asset, which other tests load again.
            var good = Object.Instantiate(Resources.Load<MonsterData>("Monsters/M_02"));
            good.level = 2;
            Game.SwitchToBattle(good, Spawner);
            Assert.That(Play(battle, "PR_10"), Is.EqualTo("PR_E_93"));
            Assert.That(Play(battle, "PR_10"), Is.EqualTo("PR_E_94"));
        }

        // Enable three times fills Alux's bar: captured, the cage, 100 coins (20 x Level1MonsterDrop 10 / 2) and 5 for
        // two Enables in a row, 2 ingredients, its bestiary page; continuing goes back to the level, the monster gone; in the
        // level loaded again the spawner brings out M_01_CHS.
        [Test]
        public void WinningCapturesTheMonster()
        {
            var battle = Load("PR_02", "PR_02", "PR_02");
            // The player walks into the spawner's monster instead of calling Fight, so the monster
            // captured is the level's own and enemySpawned can be checked after continuing.
            Player.Instance.transform.position = new Vector3(70f, 1.5f, 0f);
            foreach (var move in new[] { "PR_02", "PR_02", "PR_02" })
            {
                Play(battle, move);
            }
            Assert.That(Finish(battle), Is.EqualTo("won"));
            var alux = Resources.Load<MonsterData>("Monsters/M_01");
            Assert.That(PlayerDataManager.Instance.CapturedMonsterBestiaryDict[alux], Is.EqualTo("00000"));
            Assert.That(battle.battlePanel.cageFront.gameObject.activeSelf, Is.True);
            // 100 for the capture plus 5 for the two Enables in a row.
            Assert.That(PlayerDataManager.Instance.CurrencyAmount, Is.EqualTo(105));
            Assert.That(PlayerDataManager.Instance.Ingredients.Values.Sum(), Is.EqualTo(2));
            var bestiary = Object.FindObjectOfType<BestiaryPanel>();
            Assert.That((bestiary.GetComponent<CanvasGroup>().alpha, bestiary.level), Is.EqualTo((1f, alux.bestiaryPage)));

            Continue(battle, "BattleWonPanel");
            Assert.That(battle.gameObject.activeInHierarchy, Is.False);
            Assert.That(Spawner.enemySpawned, Is.False);
            Assert.That(Player.Instance.canControl, Is.True);
            SceneManager.LoadScene("Level-1");
            EngineLoop.Run(0.5f);
            Assert.That(Object.FindObjectOfType<PlaformingCharacter>().monsterData.ID, Is.EqualTo("M_01_CHS"), "next, its \"Gallanix starts\" version");
        }

        // With only the level's infinite products the monster's bar fills: the lost panel with its comic; continuing
        // puts the player back at the last checkpoint.
        [Test]
        public void LosingGoesBackToTheLastCheckpoint()
        {
            var battle = Load();
            // The checkpoint is set before the fight so that losing sends the player there.
            SaveStateManager.Instance.PlayerSessionData.checkPointDict["Level-1"] = new SaveStateManager.CheckpointInfo("Level-1", 1, 2);
            Fight("M_01");
            // At most 10 rounds, stopping as soon as a panel shows.
            for (int round = 0; round < 10 && Ended(battle) == null; round++)
            {
                Play(battle, "PR_10");
            }
            Assert.That(Finish(battle), Is.EqualTo("lost"));
            Assert.That(battle.enemy.GetEnergyProgress(), Is.EqualTo(1f));
            Assert.That(battle.battlePanel.battleLostPanel.comicImage.gameObject.activeSelf, Is.True);
            Assert.That(Up(battle.battlePanel.emojiSelectionArea), Is.False, "no pick after the end");

            Continue(battle, "BattleLostPanel");
            Assert.That(Player.Instance.transform.position.x, Is.EqualTo(61f).Within(0.5f), "checkpoint 2, where the player wakes up");
        }

        // Three physical attacks in a row make the monster run: the ran-away panel; continuing takes it off the level
        // and it comes back 20 to 40 s later.
        [Test]
        public void TheMonsterRunsAwayAndComesBackLater()
        {
            var battle = Load("PR_01", "PR_01", "PR_01");
            Fight("M_01");
            foreach (var move in new[] { "PR_01", "PR_01", "PR_01" })
            {
                Play(battle, move);
            }
            Assert.That(Finish(battle), Is.EqualTo("monster ran"));
            Continue(battle, "RanAwayPanel");
            Assert.That(Spawner.enemySpawned, Is.False);
            // Continue already ran 6 s, so this check is 18 s after the click, under the 20 s
            // minimum. The next one, at 42 s, is past the 40 s maximum.
            EngineLoop.Run(12f);
            Assert.That(Spawner.enemySpawned, Is.False);
            EngineLoop.Run(24f);
            Assert.That(Spawner.enemySpawned, Is.True);
        }

        // Offline: after the battle the state is saved locally, pending for the server; 5 s later the level goes on.
        [Test]
        public void OfflineTheStateIsSavedLocally()
        {
            var battle = Load("PR_06");
            // Wait until the game itself reports offline before the battle, since the URL points
            // nowhere.
            EngineLoop.RunUntil(() => !ConnectivityManager.Instance.IsConnected(), 10f);
            var backToLevel = 0;
            // This counts raises, so exactly one return to the level is expected.
            Game.OnBackToPlataforming += () => backToLevel++;
            Fight("M_01");
            Play(battle, "PR_06");
            Assert.That(Finish(battle), Is.EqualTo("player ran"));
            Continue(battle, "RanAwayPanel");
            Assert.That(PlayerPrefs.HasKey("gallanix.savestate.-1"), Is.True);
            Assert.That(LocalAccountManager.Instance.PendingToServerSet.Contains(-1), Is.True);
            Assert.That(backToLevel, Is.EqualTo(1));
        }

        // Online, against the server stand-in: winning as a registered user, the battle log goes to user/battles (level 1,
        // monster 1, the moves, won) and the state to user/alldata (the captured monster); then back to the level.
        [Test]
        public void OnlineTheBattleAndTheStateGoToTheServer()
        {
            GameServerFixture.Start();
            var battle = Load("PR_02", "PR_02", "PR_02");
            var server = ServerCommsManager.Instance;
            int userId = -1, battleId = -1, saved = 0;
            server.OnRegisterUserSuccess += (sender, args) => userId = args.UserId;
            server.OnSaveBattleSuccess += (sender, args) => battleId = args.BattleId;
            server.OnSaveAllSuccess += (sender, args) => saved++;
            // An 8-character random name per run keeps repeat runs from hitting an existing user.
            server.RegisterUser("battle_" + Guid.NewGuid().ToString("N").Substring(0, 8), "f", 9, "pw1", 1, "x");
            Assert.That(GameServerFixture.RunUntil(() => userId > 0), Is.True);
            // The battle and state are then saved under this user.
            SaveStateManager.Instance.PlayerSessionData.userId = userId;
            Fight("M_01");
            foreach (var move in new[] { "PR_02", "PR_02", "PR_02" })
            {
                Play(battle, move);
            }
            Assert.That(Finish(battle), Is.EqualTo("won"));
            Continue(battle, "BattleWonPanel");
            Assert.That(GameServerFixture.RunUntil(() => battleId > 0 && saved > 0), Is.True);

            // The fixture's private static "store" field holds the path of the JSON file it
            // writes.
            var store = (string)typeof(GameServerFixture).GetField("store", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            var root = System.Text.Json.Nodes.JsonNode.Parse(System.IO.File.ReadAllText(store));
            var row = root["battles"].AsArray().Single(b => (int)b["user_battle_id"] == battleId);
            Assert.That(((int)row["user_id"], (int)row["level_id"], (int)row["monster_id"], (int)row["won"]), Is.EqualTo((userId, 1, 1, 1)));
            // PR_02 is logged as product_id "02" with type 1, once per pick.
            Assert.That(row["json"].AsArray().Count(m => (int)m["type"] == 1 && (string)m["product_id"] == "02"), Is.EqualTo(3));
            var user = root["users"].AsArray().Single(u => (int)u["user_data"]["user_id"] == userId);
            Assert.That(user["monsters"].AsArray().Select(m => (int)m["monster_id"]), Does.Contain(1));
            Assert.That(battle.gameObject.activeInHierarchy, Is.False);
        }

        // The ending rules: bars, special conditions, forced runs, and the decision tree of a "Gallanix starts" monster
        // (END-WIN / END-RUN / END-LOSE set both bars; END-SWITCH_BAD goes on by the normal rules). NaN: the monster's bar is random.
        [TestCase("M_01", "PR_47 PR_47", "lost", 5f, float.NaN, TestName = "Crying twice loses (level 1-2)")]
        [TestCase("M_01", "PR_06", "player ran", 0f, 10f, TestName = "Run: the player runs")]
        [TestCase("M_02", "PR_01", "monster ran", 12f, 10f, TestName = "A good monster runs from a physical attack")]
        [TestCase("M_02", "PR_10 PR_10 PR_10 PR_10 PR_10", "monster ran", 0f, 70f, TestName = "A good monster runs when its bar fills")]
        [TestCase("M_02", "PR_02 PR_02", "won", 70f, 25f, TestName = "Enable on a good monster: 35 each")]
        [TestCase("M_01_CHS", "PR_02 PR_02", "won", 100f, 0f, TestName = "Tree: acceptance twice wins")]
        [TestCase("M_01_CHS", "PR_05 PR_05", "monster ran", 40f, 40f, TestName = "Tree: asking for help twice, it runs")]
        [TestCase("M_01_CHS", "PR_02 PR_01", "lost", 30f, 100f, TestName = "Tree: acceptance then aggression loses")]
        [TestCase("M_01_CHS", "PR_01 PR_01 PR_01 PR_01", "monster ran", 14.4f, 45f, TestName = "Tree: aggression switches to the normal rules")]
        public void EndingRules(string monster, string moves, string ending, float player, float enemy)
        {
            var battle = Load(moves.Split(' '));
            Fight(monster);
            foreach (var move in moves.Split(' '))
            {
                Play(battle, move);
            }
            Assert.That(Finish(battle), Is.EqualTo(ending));
            Assert.That(battle.player.GetCurrentEnergy(), Is.EqualTo(player).Within(1e-3));
            // NaN marks a random monster bar, so it is not checked.
            if (!float.IsNaN(enemy))
            {
                Assert.That(battle.enemy.GetCurrentEnergy(), Is.EqualTo(enemy).Within(1e-3));
            }
        }

        // An attack switches the tree off for that battle only: the next "Gallanix starts" battle follows it again.
        [Test]
        public void TheNextTreeBattleFollowsTheTreeAgain()
        {
            var battle = Load("PR_01", "PR_06", "PR_02", "PR_02");
            Fight("M_01_CHS");
            Play(battle, "PR_01");
            Play(battle, "PR_06");
            Assert.That(Finish(battle), Is.EqualTo("player ran"));
            Continue(battle, "RanAwayPanel");
            Fight("M_01_CHS");
            // The old result panel must be gone first, or Play would see an ended battle and
            // return null.
            EngineLoop.RunUntil(() => Ended(battle) == null, 10f);
            Play(battle, "PR_02");
            // The answer to the second acceptance shows the tree is followed again.
            Assert.That(Play(battle, "PR_02"), Is.EqualTo("PR_E_116"));
        }

        // The scoring rules: the points of the player's last move (value 12 physical PR_01 / verbal PR_04, Enable PR_02 20 /
        // good 35, Paralyze PR_07 3), by monster level (physical x0.6 + 0.2 a level above 1, verbal x1.4 - 0.2 a level
        // below 5), on a good monster, after the monster's astonishment.
        [TestCase("M_05", "PR_01", 14.4f, TestName = "Physical on level 4: x1.2")]
        [TestCase("M_03", "PR_04", 9.6f, TestName = "Verbal on level 2: x0.8")]
        [TestCase("M_02", "PR_07", 0f, TestName = "Paralyze on a good monster: 0")]
        [TestCase("M_02", "PR_02 PR_04", -20f, TestName = "Verbal on a good monster: -20")]
        [TestCase("M_01", "PR_03 PR_03 PR_01", 0f, TestName = "Physical after its astonishment: 0")]
        [TestCase("M_01", "PR_02 PR_03 PR_03 PR_02", -20f, TestName = "Enable after its astonishment: negated")]
        public void ScoringRules(string monster, string moves, float points)
        {
            var battle = Load(moves.Split(' '));
            Fight(monster);
            var list = moves.Split(' ');
            // Every move but the last is only played; the last one is scored.
            foreach (var move in list.Take(list.Length - 1))
            {
                Play(battle, move);
            }
            // The earlier moves' points must be in before the bar is read. Otherwise "before"
            // could still change and the difference would not be the last move's alone.
            EngineLoop.RunUntil(() => Up(battle.battlePanel.emojiSelectionArea), 30f);
            var before = battle.player.GetCurrentEnergy();
            Play(battle, list.Last());
            EngineLoop.Run(2.5f);
            // The bar is clamped to [0, energyToWin], so a negative score from 0 stays at 0.
            // Physical on level 4 gives 12 x (0.6 + 0.2 x 3) = 14.4, and verbal on level 2 gives
            // 12 x (1.4 - 0.2 x 3) = 9.6.
            Assert.That(battle.player.GetCurrentEnergy(), Is.EqualTo(Mathf.Clamp(before + points, 0f, battle.player.energyToWin)).Within(1e-3));
        }
    }
}
