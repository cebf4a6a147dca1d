/*
 * Drives the lab and bestiary through the real MainMenu scene, using clicks and drags from
 * PlayerHooks and time from EngineLoop. Each test starts from a saved state written to PlayerPrefs
 * and loaded by SaveStateManager. Outcomes are then read from PlayerDataManager, the on-screen
 * labels and the saved JSON. The SetUp and TearDown swap the server URL environment variable and
 * clear the PlayerPrefs keys they use, so tests do not share saves or queued uploads. One test
 * replaces the offline start with a live GameServerFixture to check the upload. LabRuleTests
 * checks recipe matching and prices directly on the managers.
 */
using System;
using System.Linq;
using Gallanix.BattleSystem;
using Gallanix.LabSystem;
using Gallanix.ServerComms;
using NUnit.Framework;
using TelneRen.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace Game.Tests.Lab
{
    // The lab and the bestiary as the main menu and its persistent UI join them, for a returning player (user 7, school
    // year 1, 100 coins) whose saved state is loaded as the login does; offline (the game's server URL takes no connections).
    public class LabTests
    {
        /// <summary>
        /// The ingredient amounts 4, 2, 3 are the counts the shelf shows first. The non-plunger
        /// product units, 2 and 3, are what the trade tests add to. A bought reveal turns the
        /// monster's five-character string from "00000" into "01000". StartAtTheMainMenu swaps in
        /// another id by replacing the "userId":7 text.
        /// </summary>
        const string Saved = "{\"userId\":7,\"userName\":\"ana\",\"userData\":{\"totalMoney\":100,\"languageCode\":\"es\",\"emojiId\":1,\"schoolYear\":\"1\"},"
            + "\"ingredientList\":[{\"ID\":1,\"levelId\":1,\"amount\":4},{\"ID\":2,\"levelId\":1,\"amount\":2},{\"ID\":3,\"levelId\":1,\"amount\":3}],"
            + "\"productList\":[{\"ID\":9,\"levelId\":1,\"amount\":2},{\"ID\":47,\"levelId\":1,\"amount\":2},{\"ID\":11,\"levelId\":1,\"amount\":3}],"
            + "\"monsterList\":[{\"ID\":1,\"bestiaryInfoPurchased\":\"00000\"}]}";

        /// <summary>
        /// Holds the GAME_SERVER_URL value from before the test, which the TearDown writes back.
        /// </summary>
        string serverUrl;
        PlayerDataManager player;
        LabPanel lab;

        [SetUp]
        public void StartOffline()
        {
            EngineLoop.Reset();
            serverUrl = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
            Environment.SetEnvironmentVariable("GAME_SERVER_URL", "http://127.0.0.1:9/");
            StartAtTheMainMenu(7);
        }

        void StartAtTheMainMenu(int userId)
        {
            // Clears any user queued by an earlier test, so the pending-upload checks see only
            // this test's saves.
            PlayerPrefs.DeleteKey("gallanix.pendingUploads");
            // The save is stored under the prefix plus the user id, and LoadLocally reads that
            // same key, as the login does.
            PlayerPrefs.SetString("gallanix.savestate." + userId, Saved.Replace("\"userId\":7", "\"userId\":" + userId));
            MonoSingleton<SaveStateManager>.Instance.LoadLocally(userId);
            player = MonoSingleton<PlayerDataManager>.Instance;
            SceneManager.LoadScene("MainMenu");
            // Half a second lets the scene's objects start before LabPanel is searched for.
            EngineLoop.Run(0.5f);
            lab = UnityEngine.Object.FindObjectOfType<LabPanel>();
        }

        [TearDown]
        public void RestoreNetwork()
        {
            EngineLoop.Reset();
            PlayerPrefs.DeleteKey("gallanix.pendingUploads");
            PlayerPrefs.DeleteKey("gallanix.savestate.7");
            Environment.SetEnvironmentVariable("GAME_SERVER_URL", serverUrl);
        }

        static void Click(string name) => Click(GameObject.Find(name));
        static void Click(Component c) => Click(c.gameObject);
        /// <summary>
        /// Fails the test if the object is missing, runs the click hook with no arguments, then
        /// advances 0.1 s so the handlers and short reactions run.
        /// </summary>
        static void Click(GameObject g)
        {
            Assert.That(g, Is.Not.Null);
            PlayerHooks.Commands["click"](g, new string[0]);
            EngineLoop.Run(0.1f);
        }

        /// <summary>
        /// Ids starting with IN load from Ingredients and all others from Products, so "PR_02"
        /// loads "Products/PR_02".
        /// </summary>
        static T Get<T>(string id) where T : UnityEngine.Object => Resources.Load<T>(id.StartsWith("IN") ? "Ingredients/" + id : "Products/" + id);
        IngredientHolder Holder(string id) => lab.ingredentPanel.GetIngredientHolderForID(id);
        /// <summary>
        /// The 1.5 s lets the lab's opening finish before a test touches its slots or buttons.
        /// </summary>
        void OpenLab() { Click("MojiMixButton"); EngineLoop.Run(1.5f); }

        // Tap one holder and drag another into the slots, mix: the recipe's product; an unknown pair gives the plunger.
        [Test]
        public void MixingUsesOneOfEachAndGivesTheRecipesProductOrThePlunger()
        {
            OpenLab();
            // Only holders that PlayerHooks reports as not hidden are counted. That gives five:
            // the three saved ingredients and two with none.
            var shelf = lab.ingredentPanel.ingredientGrid.GetComponentsInChildren<IngredientHolder>().Where(h => !PlayerHooks.Hidden(h.gameObject));
            Assert.That(shelf.Select(h => h.counterLabel.text), Is.EqualTo(new[] { "x4", "x2", "x3", "x0", "x0" }), "the shelf on screen");
            Click(Holder("IN_01"));
            // Tapping IN_01 filled the first slot, and dragging IN_02 fills the second, as the
            // next assert checks.
            PlayerHooks.Commands["drag"](Holder("IN_02").gameObject, new[] { "100", "300", "700", "450" });
            EngineLoop.Run(1f);
            Assert.That((lab.mixerSlot1.GetIngredientData().ID, lab.mixerSlot2.GetIngredientData().ID), Is.EqualTo(("IN_01", "IN_02")));
            // Placing an ingredient in a slot lowers its label from x4 to x3 before any mix, while
            // the player's own count only drops when the mix is done.
            Assert.That(Holder("IN_01").counterLabel.text, Is.EqualTo("x3"));

            Click("MixButton");
            // After 3 s the mix is complete: IN_01 goes 4 to 3, IN_02 goes 2 to 1, and PR_01 goes
            // 0 to 1.
            EngineLoop.Run(3f);
            Assert.That(player.GetIngredientCount(Get<IngredientData>("IN_01")), Is.EqualTo(3));
            Assert.That(player.GetIngredientCount(Get<IngredientData>("IN_02")), Is.EqualTo(1));
            Assert.That(player.GetProductCount(Get<ProductData>("PR_01")), Is.EqualTo(1));
            Assert.That((Holder("IN_01").counterLabel.text, Holder("IN_02").counterLabel.text), Is.EqualTo(("x3", "x1")));

            // Two taps put IN_03 in both slots, and tapping slot 1 empties it again. IN_01 then
            // fills it, leaving IN_01 with IN_03, a pair with no recipe.
            Click(Holder("IN_03"));
            Click(Holder("IN_03"));
            Click(lab.mixerSlot1);
            Click(Holder("IN_01"));
            EngineLoop.Run(1f);
            Click("MixButton");
            EngineLoop.Run(3f);
            // One unknown mix adds one plunger, so the saved state already held two. IN_03 goes
            // from 3 to 2.
            Assert.That(player.GetProductCount(lab.plungerProductData), Is.EqualTo(3));
            Assert.That(player.GetIngredientCount(Get<IngredientData>("IN_03")), Is.EqualTo(2));
            // One entry is queued per mix, in mix order. Offline they stay pending and are written
            // into the save when the game quits.
            Assert.That(MonoSingleton<SaveStateManager>.Instance.PlayerSessionData.pendingCombinationsList, Is.EqualTo(new[] { "1,2,1", "3,1,9" }));
            MonoSingleton<SaveStateManager>.Instance.OnApplicationQuitCleanup(); // as leaving the game does
            Assert.That(PlayerPrefs.GetString("gallanix.savestate.7"), Does.Contain("\"pendingCombinationsList\":[\"1,2,1\",\"3,1,9\"]"), "kept when leaving offline");
        }

        // The recipe book sells a recipe for its price and shows its combinations; one too dear cannot be bought.
        [Test]
        public void RecipeBookSellsARecipeForCoinsAndRefusesWhenShort()
        {
            OpenLab();
            Click("RecipeBookButton");
            EngineLoop.Run(1f);
            // Rows are keyed by their displayed product name, so lookups go through GetName.
            var rows = UnityEngine.Object.FindObjectsOfType<RecipeHolder>().ToDictionary(r => r.productNameLabel.text);
            var guacamole = rows[Get<ProductData>("PR_02").GetName()];
            Click(guacamole.purchaseButton);
            EngineLoop.Run(1.5f);
            // Starting from 100 coins, 50 remain, so the PR_02 recipe costs 50. The side panel's
            // currency label shows the same 50.
            Assert.That(player.CurrencyAmount, Is.EqualTo(50));
            Assert.That(player.BoughtRecipesSet, Is.EquivalentTo(new[] { "PR_02" }));
            Assert.That(guacamole.combinationHolder.GetComponentsInChildren<RecipeCombination>().Length, Is.EqualTo(2));
            Assert.That(GameObject.Find("SidePanel/CurrencyHolder/CurrencyLabel").GetComponent<Text>().text, Is.EqualTo("50"));

            player.CurrencyAmount = 29;
            var salsa = rows[Get<ProductData>("PR_01").GetName()];
            // With 29 coins the buy button is disabled. Calling PurchaseRecipe directly also
            // changes neither the coins nor the bought set.
            Assert.That(salsa.purchaseButton.interactable, Is.False);
            salsa.PurchaseRecipe();
            Assert.That((player.CurrencyAmount, player.BoughtRecipesSet.Count), Is.EqualTo((29, 1)));
        }

        // Three plungers at the trash can buy one random product; below the rate its button is gone.
        [Test]
        public void TrashCanTradesThePlungersForARandomProduct()
        {
            // The saved non-plunger products are the 2 and the 3, so the saved entry of 2 is the
            // plungers. One more reaches the trade rate, which makes the trash can button appear.
            player.AddProduct(lab.plungerProductData, 1);
            OpenLab();
            Assert.That(lab.trashcanButton.activeSelf, Is.True);
            int others = player.Products.Where(p => p.Key != lab.plungerProductData).Sum(p => p.Value);
            Click(lab.trashcanButton);
            EngineLoop.Run(2f);
            Assert.That(player.GetProductCount(lab.plungerProductData), Is.EqualTo(0));
            // The trade takes every plunger and adds exactly one other product unit. With no
            // plungers left, the button hides.
            Assert.That(player.Products.Where(p => p.Key != lab.plungerProductData).Sum(p => p.Value), Is.EqualTo(others + 1));
            Assert.That(lab.trashcanButton.activeSelf, Is.False);
        }

        // The trade's product comes with the click, as the plungers go: a quit during its animation saves both.
        [Test]
        public void TheTradeGivesItsProductAtOnce()
        {
            player.AddProduct(lab.plungerProductData, 1);
            OpenLab();
            Click(lab.trashcanButton);
            // No loop time runs after the click, yet the product is already counted: the 2 + 3
            // saved units plus the one traded.
            Assert.That(player.Products.Where(p => p.Key != lab.plungerProductData).Sum(p => p.Value), Is.EqualTo(2 + 3 + 1));
        }

        // Resetting the mixers (as the lab's show and hide do) while a mix animates.
        [Test]
        public void ResettingTheMixersDuringAMix()
        {
            OpenLab();
            Click(Holder("IN_01"));
            Click(Holder("IN_02"));
            EngineLoop.Run(1f);
            Click("MixButton");
            // MixButton was clicked without running the loop, so the mix is still animating when
            // ResetMixers is called.
            Assert.That(() => lab.ResetMixers(), Throws.Nothing);
        }

        // The drawer shows one emoji per owned unit and a counted holder for platforming products, never the plunger;
        // in a level also those infinite there (x99 for platforming ones).
        [Test]
        public void ProductsDrawerShowsTheOwnedProducts()
        {
            OpenLab();
            Click("DrawerToggle");
            EngineLoop.Run(1f);
            var drawer = lab.productPanel;
            // Two units of PR_47 give two emojis. PR_11 goes into one counted holder instead, and
            // the plungers appear in neither display.
            Assert.That(drawer.emojiDisplay.GetComponentsInChildren<Emoji>().Select(e => e.productData.ID), Is.EqualTo(new[] { "PR_47", "PR_47" }));
            var holders = drawer.platformEmojiDisplay.GetComponentsInChildren<PlatformProductHolder>();
            Assert.That(holders.Select(h => (h.GetProductData().ID, h.counterLabel.text)), Is.EqualTo(new[] { ("PR_11", "x3") }));
            // An anchored y of 0 means the drawer has slid fully into place.
            Assert.That(drawer.CachedRectTransform.anchoredPosition.y, Is.EqualTo(0f).Within(0.01f));

            Click("CloseLabButton");
            EngineLoop.Run(1.5f);
            // The same drawer reference is read after Level-1 loads, so the drawer must survive
            // the scene change.
            SceneManager.LoadScene("Level-1");
            EngineLoop.Run(1f);
            Click("TopBarMixerButton");
            EngineLoop.Run(1.5f);
            // In the level, PR_48 is listed first and PR_10 gets a holder with x99. Both holders
            // must be on screen.
            Assert.That(drawer.emojiDisplay.GetComponentsInChildren<Emoji>().Select(e => e.productData.ID), Is.EqualTo(new[] { "PR_48", "PR_47", "PR_47" }));
            holders = drawer.platformEmojiDisplay.GetComponentsInChildren<PlatformProductHolder>();
            Assert.That(holders.Select(h => (h.GetProductData().ID, h.counterLabel.text)), Is.EquivalentTo(new[] { ("PR_11", "x3"), ("PR_10", "x99") }));
            Assert.That(holders.Where(h => !PlayerHooks.Hidden(h.gameObject)).Count(), Is.EqualTo(2), "the holders on screen");
        }

        // A platforming product used up: its holder shows x0.
        [Test]
        public void AUsedUpPlatformingProductShowsNone()
        {
            OpenLab();
            player.RemoveProduct(Get<ProductData>("PR_11"), 3);
            // Removing all three units updates the label at once, without a loop step, and the
            // holder stays and shows x0.
            Assert.That(lab.productPanel.platformEmojiDisplay.GetComponentInChildren<PlatformProductHolder>().counterLabel.text, Is.EqualTo("x0"));
        }

        // Page 1: the captured monster in colour, the other as a silhouette; its sheet; a reveal bought with coins.
        [Test]
        public void BestiaryShowsCapturedMonstersAndSellsReveals()
        {
            Click("BestiaryButton");
            EngineLoop.Run(1.5f);
            Click("PageButton1");
            EngineLoop.Run(1.5f);
            // The icon tint tells them apart: white for the captured monster, black for the
            // silhouette.
            var icons = GameObject.Find("MonstersRoot").GetComponentsInChildren<BestiaryMonsterButton>().Select(b => (b.monsterIcon.sprite.name, b.monsterIcon.color));
            Assert.That(icons, Is.EqualTo(new[] { ("M_01", Color.white), ("M_02", Color.black) }));
            Assert.That(GameObject.Find("SheetPanel/MonsterName").GetComponent<Text>().text, Is.EqualTo("Alux"));
            Assert.That(GameObject.Find("BuySecretButton/Price").GetComponent<Text>().text, Is.EqualTo("15"));

            Click("BuySecretButton");
            var alux = player.GetCapturedMonsters().Single();
            // The reveal costs 15, so 100 becomes 85, and the second character of the bestiary
            // string flips to 1.
            Assert.That((player.CurrencyAmount, player.CapturedMonsterBestiaryDict[alux]), Is.EqualTo((85, "01000")));
            Assert.That(GameObject.Find("BuySecretButton"), Is.Null);
            player.CurrencyAmount = 5;
            // With 5 coins, BuyItem(2) is refused: neither the coins nor the string change.
            UnityEngine.Object.FindObjectOfType<BestiaryPanel>().BuyItem(2);
            Assert.That((player.CurrencyAmount, player.CapturedMonsterBestiaryDict[alux]), Is.EqualTo((5, "01000")));
            // Selecting the second monster shows its own price on the buy button.
            Click(GameObject.Find("MonstersRoot").transform.GetChild(1).gameObject);
            Assert.That(GameObject.Find("BuySecretButton/Price").GetComponent<Text>().text, Is.EqualTo("15"), "Chaneque's secret has a price");
        }

        // The info carousel: the page the arrows bring in is on screen, the first gone off it.
        [Test]
        public void InfoArrowsBringThePagesOnScreen()
        {
            Click("InfoButton");
            Click("InfoRightButton");
            Click("InfoRightButton");
            EngineLoop.Run(1f);
            // After two right arrows the container and page 3 are on screen, and page 1 is off it.
            Assert.That(new[] { "InfoPages", "InfoPage3", "InfoPage1" }.Select(n => PlayerHooks.Hidden(GameObject.Find(n))), Is.EqualTo(new[] { false, false, true }));
        }

        // Offline, closing the lab or the bestiary keeps the state in PlayerPrefs and the user pending for the server.
        [Test]
        public void ClosingTheLabOrTheBestiarySavesLocallyAndPendingWhenOffline()
        {
            OpenLab();
            player.CurrencyAmount = 60;
            Click("CloseLabButton");
            EngineLoop.Run(1.5f);
            // The save is parsed back as SessionData to check the coins. User 7 must also be
            // queued in pendingUploads.
            var saved = JsonUtility.FromJson<SaveStateManager.SessionData>(PlayerPrefs.GetString("gallanix.savestate.7"));
            Assert.That(saved.userData.totalMoney, Is.EqualTo(60));
            Assert.That(PlayerPrefs.GetString("gallanix.pendingUploads"), Does.Contain("7"));

            Click("BestiaryButton");
            EngineLoop.Run(1.5f);
            player.CurrencyAmount = 40;
            Click("CloseBestiaryButton");
            // No loop time runs after closing the bestiary beyond the click's 0.1 s, so the local
            // save happens within it.
            saved = JsonUtility.FromJson<SaveStateManager.SessionData>(PlayerPrefs.GetString("gallanix.savestate.7"));
            Assert.That(saved.userData.totalMoney, Is.EqualTo(40));
        }

        // Online, closing the bestiary sends the state to the server (user/alldata): the session reads it back.
        [Test]
        public void ClosingTheBestiaryOnlineSendsTheStateToTheServer()
        {
            // Resets the loop left by the offline SetUp before starting the fixture server and
            // registering a new user on it.
            EngineLoop.Reset();
            serverUrl = GameServerFixture.Start();
            var server = ServerCommsManager.Instance;
            int id = 0;
            server.OnRegisterUserSuccess += (sender, args) => id = args.UserId;
            server.RegisterUser("lab_ana", "f", 9, "pw1", 1, "x", 24, 9, language: "es", schoolCCT: "", town: "", emojiId: 1, schoolYear: 1);
            Assert.That(GameServerFixture.RunUntil(() => id > 0));
            // Restarts the main menu for the registered id, then waits until ConnectivityManager
            // reports a connection.
            StartAtTheMainMenu(id);
            Assert.That(GameServerFixture.RunUntil(() => MonoSingleton<ConnectivityManager>.Instance.IsConnected()));

            Click("BestiaryButton");
            EngineLoop.Run(1.5f);
            Click("PageButton1");
            Click("BuyPersonalityButton");
            bool saved = false;
            // The handler is attached before the close, so the save-success event is not missed.
            ServerCommsManager.Instance.OnSaveAllSuccess += (sender, args) => saved = true;
            Click("CloseBestiaryButton");
            Assert.That(GameServerFixture.RunUntil(() => saved));
            SessionArgs session = null;
            ServerCommsManager.Instance.OnGetSessionSuccess += (sender, args) => session = args;
            ServerCommsManager.Instance.GetSession("lab_ana", "pw1");
            Assert.That(GameServerFixture.RunUntil(() => session != null));
            // A fresh session read from the server shows the upload: 100 coins became 90 after the
            // personality purchase, and the bestiary string is "10000". The user is then no longer
            // queued in pendingUploads.
            Assert.That((session.UserData.TotalMoney, (string)session.Monsters[0]["bestiario"], session.Items.Count), Is.EqualTo((90, "10000", 3)));
            Assert.That(PlayerPrefs.GetString("gallanix.pendingUploads"), Does.Not.Contain(id.ToString()));
        }
    }

    // The mixing and buying rules, without a scene.
    public class LabRuleTests
    {
        [SetUp]
        public void Clean() { EngineLoop.Reset(); }

        /// <summary>
        /// Same path mapping as LabTests.Get: ids starting with IN load from Ingredients, all
        /// others from Products.
        /// </summary>
        static T Load<T>(string id) where T : UnityEngine.Object => Resources.Load<T>(id.StartsWith("IN") ? "Ingredients/" + id : "Products/" + id);

        // The pair is matched exactly, in either order: A + A is not A + B's recipe.
        [Test]
        public void RecipesMatchTheExactPairInEitherOrder()
        {
            var recipes = MonoSingleton<RecipeManager>.Instance;
            IngredientData in1 = Load<IngredientData>("IN_01"), in2 = Load<IngredientData>("IN_02"), in4 = Load<IngredientData>("IN_04");
            // IN_02 with IN_01, the reverse of the mix test's order, still gives PR_01. A repeated
            // ingredient, or the pair IN_01 with IN_04, has no recipe.
            Assert.That(recipes.GetCombnationProduct(in2, in1), Is.SameAs(Load<ProductData>("PR_01")));
            Assert.That(recipes.GetCombnationProduct(in2, in4), Is.SameAs(Load<ProductData>("PR_02")));
            Assert.That(recipes.ContainsCombination(in1, in1), Is.False);
            Assert.That(recipes.GetCombnationProduct(in1, in4), Is.Null);
        }

        // Prices by the product's category from the economy sheet (ASSERTIVE and the rest as physical); unknown keys cost 0.
        [TestCase(PlayerProductData.Category.PHYSICAL_ATTACK, 30)]
        [TestCase(PlayerProductData.Category.VERBAL_ATTACK, 40)]
        [TestCase(PlayerProductData.Category.RUN, 20)]
        [TestCase(PlayerProductData.Category.ENABLE, 50)]
        [TestCase(PlayerProductData.Category.ASK_FOR_HELP, 25)]
        [TestCase(PlayerProductData.Category.ASSERTIVE, 30)]
        [TestCase(PlayerProductData.Category.HIDE, 30)]
        public void RecipePriceComesFromTheEconomyByCategory(PlayerProductData.Category category, int price)
        {
            // A fresh RecipeData whose product has only a category takes its price from the
            // economy by that category. The cases show ASSERTIVE and HIDE at the physical attack
            // price of 30.
            var recipe = ScriptableObject.CreateInstance<RecipeData>();
            recipe.product = ScriptableObject.CreateInstance<PlayerProductData>();
            ((PlayerProductData)recipe.product).category = category;
            Assert.That(recipe.Price, Is.EqualTo(price));
            // A key the economy does not hold returns 0 rather than failing.
            Assert.That(Economy.GetValueForKey("M99_1"), Is.EqualTo(0));
        }
    }
}
