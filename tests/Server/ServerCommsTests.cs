/*
 * Drives ServerCommsManager against the GameServerFixture server and checks what its events
 * deliver. SetUp resets the engine loop, clears a private static field of the manager, makes sure
 * the server runs and takes the manager's singleton. Call hooks the manager's Success and Failed
 * events by name, sends one request, steps frames until one of them fires and unhooks both. Ok and
 * Code build on Call, and Register and Session build on Ok. The server's store lasts for the whole
 * run, so each test registers its own username.
 */
using System;
using System.Linq;
using System.Reflection;
using Gallanix.ServerComms;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

namespace Game.Tests.Server
{
    // ServerCommsManager against the server stand-in, through engine frames: each call group's success event with its
    // parsed data, and the game's error codes on the failure events.
    public class ServerCommsTests
    {
        /// <summary>
        /// Taken fresh from ServerCommsManager.Instance in each SetUp.
        /// </summary>
        ServerCommsManager scm;

        [SetUp]
        public void Launch()
        {
            EngineLoop.Reset();
            // _dbLookup is static, so it outlives any one test; setting it to null means no value
            // from an earlier test reaches this one.
            typeof(ServerCommsManager).GetField("_dbLookup", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // Reuses the running server if it is alive, otherwise brings it back on the same port
            // and store, so a test that stopped the server and then failed does not leave the next
            // test offline.
            GameServerFixture.Start();
            scm = ServerCommsManager.Instance;
        }

        /// <summary>
        /// Records the last args an event delivered and whether it fired at all; On has the
        /// (sender, args) shape, so one Catch can be bound to any event whose args fit T.
        /// </summary>
        class Catch<T>
        {
            public T Args;
            public bool Got;
            public void On(object sender, T args) { Args = args; Got = true; }
        }

        // Sends a request, runs frames until On<name>Success or On<name>Failed comes, gives back their args.
        (T ok, ResponseErrorArgs failed) Call<T>(string name, Action send) where T : EventArgs
        {
            var ok = new Catch<T>();
            var failed = new Catch<ResponseErrorArgs>();
            // The event names are "On" + name + "Success" and "On" + name + "Failed"; a name with
            // no such event makes GetEvent return null and the next line throw.
            var events = new[] { ("Success", (object)ok), ("Failed", failed) }
                .Select(e => (info: typeof(ServerCommsManager).GetEvent("On" + name + e.Item1), target: e.Item2)).ToArray();
            // CreateDelegate accepts a method whose parameters are less derived than the event's,
            // so with T = EventArgs (as Code uses it) On binds to any success event whatever its
            // args type.
            var handlers = events.Select(e => Delegate.CreateDelegate(e.info.EventHandlerType, e.target, e.target.GetType().GetMethod("On"))).ToArray();
            for (int i = 0; i < 2; i++) events[i].info.AddEventHandler(scm, handlers[i]);
            send();
            // Waits at most 30 s of wall-clock time; a false result means neither event fired.
            Assert.That(GameServerFixture.RunUntil(() => ok.Got || failed.Got), Is.True, name + ": no answer");
            // Unhooked so that later requests do not keep writing into this call's Catch objects.
            for (int i = 0; i < 2; i++) events[i].info.RemoveEventHandler(scm, handlers[i]);
            // Fails only if a failure came with args and a success came too.
            Assert.That(failed.Args == null || ok.Got == false);
            return (ok.Args, failed.Args);
        }

        T Ok<T>(string name, Action send) where T : EventArgs
        {
            var (ok, failed) = Call<T>(name, send);
            // The message is built lazily, so failed.ErrorCode is read only when failed is not
            // null.
            Assert.That(failed, Is.Null, () => name + " failed: " + failed.ErrorCode + " " + failed.ErrorMessage);
            return ok;
        }

        /// <summary>
        /// 0 when the success event came; otherwise the game's error code, such as 302 or 601
        /// below.
        /// </summary>
        int Code(string name, Action send) => Call<EventArgs>(name, send).failed?.ErrorCode ?? 0;

        /// <summary>
        /// The defaults are the profile the login test reads back: gender "f", age 9, country 24,
        /// state 9, emoji 3, language "es", and school year 3, which returns as "3".
        /// </summary>
        int Register(string name, string password = "pw1", int question = 1, string answer = "Firulais", int emoji = 3) =>
            Ok<RegisterUserArgs>("RegisterUser", () => scm.RegisterUser(name, "f", 9, password, question, answer, 24, 9,
                language: "es", schoolCCT: "09DPR1009Q", town: "Álvaro Obregón", emojiId: emoji, schoolYear: 3)).UserId;

        SessionArgs Session(string name, string password) => Ok<SessionArgs>("GetSession", () => scm.GetSession(name, password));

        [Test]
        public void ValidatesRegistersAndLogsIn()
        {
            Ok<EventArgs>("ValidateUserName", () => scm.ValidateUserName("srv_ana"));
            var id = Register("srv_ana");
            // Registering a name that is already taken fails with 302, and from then on validating
            // that name fails with 101.
            Assert.That(Code("RegisterUser", () => scm.RegisterUser("srv_ana", "f", 9, "pw", 1, "x")), Is.EqualTo(302));
            Assert.That(Code("ValidateUserName", () => scm.ValidateUserName("srv_ana")), Is.EqualTo(101));

            var user = Session("srv_ana", "pw1").UserData;
            Assert.That((user.UserId, user.Username, user.Gender, user.Age, user.SchoolYear, user.CountryId, user.StateId, user.EmojiId, user.Language),
                Is.EqualTo((id, "srv_ana", "f", 9, "3", 24, 9, 3, "es")));
            // A wrong password gives 204, and an unknown user gives 203.
            Assert.That(Code("GetSession", () => scm.GetSession("srv_ana", "wrong")), Is.EqualTo(204));
            Assert.That(Code("GetSession", () => scm.GetSession("srv_nobody", "pw1")), Is.EqualTo(203));
        }

        [Test]
        public void RecoversAPasswordWithTheSecretAnswer()
        {
            var id = Register("srv_beto", question: 2, answer: "Azul", emoji: 4);
            // 501 for a user that does not exist; 502 when the emoji differs from the one
            // registered (4 here, 5 given).
            Assert.That(Code("RecoverBegin", () => scm.RecoverBegin("srv_nobody", 4)), Is.EqualTo(501));
            Assert.That(Code("RecoverBegin", () => scm.RecoverBegin("srv_beto", 5)), Is.EqualTo(502));

            var begin = Ok<RecoverBeginArgs>("RecoverBegin", () => scm.RecoverBegin("srv_beto", 4));
            Assert.That((begin.UserId, begin.Username, begin.SecretQuestionId, begin.SecretAnswer), Is.EqualTo((id, "srv_beto", 2, "Azul")));
            // The true answer is offered among four choices.
            Assert.That(begin.AnswerList, Has.Member("Azul").And.Count.EqualTo(4));

            // A wrong answer gives 505 and the password is not changed; with the right answer the
            // new password "pw2" logs in.
            Assert.That(Code("RecoverEnd", () => scm.RecoverEnd("srv_beto", 2, "Rojo", "pw2")), Is.EqualTo(505));
            Ok<EventArgs>("RecoverEnd", () => scm.RecoverEnd("srv_beto", 2, begin.SecretAnswer, "pw2"));
            Assert.That(Session("srv_beto", "pw2").UserData.UserId, Is.EqualTo(id));
        }

        // Save all (alldata), UpdateUser and RestartItems, read back through the session.
        [Test]
        public void SavesAllUpdatesAndRestartsItems()
        {
            var id = Register("srv_carla");
            // levelPicturesEnabled returns from the session as the user's LevelPoint.
            var data = new SaveStateManager.SessionData { userId = id, levelPicturesEnabled = "0100" };
            data.userData.totalMoney = 250;
            data.userData.schoolYear = "4";
            data.customizationList.Add(new SaveStateManager.CustomizationElement { ID = "piel", elementData = new Vector4(0.8f, 0.6f, 0.5f, 1f) });
            data.ingredientList.Add(new SaveStateManager.IngredientElement { ID = 3, levelId = 1, amount = 4 });
            data.productList.Add(new SaveStateManager.ProductElement { ID = 2, levelId = 1, amount = 1 });
            data.monsterList.Add(new SaveStateManager.MonsterElement { ID = 2, bestiaryInfoPurchased = "10000" });
            data.recipeList.Add("05");
            Ok<EventArgs>("SaveAll", () => scm.SaveAllData(data));
            // User 9999 was never registered, so the save is refused with 601.
            Assert.That(Code("SaveAll", () => scm.SaveAllData(new SaveStateManager.SessionData { userId = 9999 })), Is.EqualTo(601));
            // UpdateUser takes the id as a string and changes only the fields named here; money
            // and school year from the save stay as they were.
            Ok<EventArgs>("UpdateUser", () => scm.UpdateUser(id.ToString(), age: 10, stateId: 14, language: "en"));

            var session = Session("srv_carla", "pw1");
            var user = session.UserData;
            Assert.That((user.TotalMoney, user.SchoolYear, user.LevelPoint, user.Age, user.StateId, user.Language), Is.EqualTo((250, "4", "0100", 10, 14, "en")));
            Assert.That((string)user.Custom[0]["feature"], Is.EqualTo("piel"));
            Assert.That((session.Items[0]["ingredient_id"].AsInt, session.Items[0]["amount"].AsInt, session.Products.Count), Is.EqualTo((3, 4, 1)));
            Assert.That(((string)session.Monsters[0]["bestiario"], (string)session.Recipes[0]["product_id"]), Is.EqualTo(("10000", "05")));

            Ok<EventArgs>("RestartItems", () => scm.RestartItems(id.ToString()));
            session = Session("srv_carla", "pw1");
            // RestartItems empties ingredients and products but leaves the captured monster.
            Assert.That((session.Items.Count, session.Products.Count, session.Monsters.Count), Is.EqualTo((0, 0, 1)));
        }

        // A painting, random paintings, a battle, a captured monster and a recipe; the session lists them.
        [Test]
        public void SavesPaintingBattleMonsterAndRecipe()
        {
            var id = Register("srv_dani").ToString();
            // A 4×4 texture encoded as PNG gives the request a valid image body.
            var png = new Texture2D(4, 4).EncodeToPNG();
            var paint = Ok<SavePaintingArgs>("SavePainting", () => scm.SavePainting(id, "1", "1690000000.png", png));
            // The server stores the painting under the user id, an underscore and the given file
            // name.
            Assert.That(paint.PaintName, Is.EqualTo(id + "_1690000000.png"));
            Assert.That(Code("SavePainting", () => scm.SavePainting("9999", "1", "1.png", png)), Is.EqualTo(601));
            var random = Ok<RandomPaintingArgs>("GetRandomPaintings", () => scm.GetRandomPaintings(id, 15)).PaintingList;
            Assert.That(random.Any(p => p.PaintingId == paint.PaintId && p.FileName == paint.PaintName));

            Assert.That(Ok<SaveBattleArgs>("SaveBattle", () => scm.SaveBattle(id, "1", "2", "[{\"emoji\":3}]", 12.5f, 40, 0, true)).BattleId, Is.GreaterThan(0));
            Assert.That(Ok<SaveCapturedMonsterArgs>("SaveCapturedMonster", () => scm.SaveCapturedMonster(id, "3")).MonsterId, Is.GreaterThan(0));
            Assert.That(Ok<SaveRecipeArgs>("SaveRecipe", () => scm.SaveRecipe(id, "2")).RecipeId, Is.GreaterThan(0));
            // A recipe id with no product behind it fails with 603.
            Assert.That(Code("SaveRecipe", () => scm.SaveRecipe(id, "99")), Is.EqualTo(603));

            var session = Session("srv_dani", "pw1");
            Assert.That(((string)session.Paints[0]["paint_url"], session.Paints[0]["paint_id"].AsInt), Is.EqualTo((paint.PaintName, paint.PaintId)));
            // Recipe "2" comes back as product_id "02", zero-padded.
            Assert.That((session.Battles.Count, session.Monsters[0]["monster_id"].AsInt, (string)session.Recipes[0]["product_id"]), Is.EqualTo((1, 3, "02")));
        }

        [Test]
        public void LookupsParseEveryRow()
        {
            var countries = Ok<CountryArgs>("RequestCountries", scm.RequestCountries).CountryList;
            var mexico = countries.Single(c => c.Name == "México");
            // The counts are those of the server's lookup data: 34 countries, with 32 states for
            // México.
            Assert.That((countries.Count, mexico.States.Count), Is.EqualTo((34, 32)));
            Assert.That(mexico.States.Any(s => s.StateId == 9 && s.Name == "Ciudad de México" && s.CountryId == mexico.CountryId));
            var questions = Ok<SecretQuestionsArgs>("RequestQuestions", scm.RequestQuestions).QuestionList;
            Assert.That((questions.Count, questions[0].QuestionId, questions[0].Text), Is.EqualTo((5, 1, "¿Cómo se llama tu mascota?")));
            var answers = Ok<SecretAnswersArgs>("RequestAnswers", scm.RequestAnswers).AnswerList;
            Assert.That((answers.Count, answers[5].AnswerId, answers[5].Text), Is.EqualTo((20, 6, "Azul")));

            var byCode = Ok<PostalCodeArgs>("RequestPostalCodes", () => scm.RequestPostalCodes(1000)).PostalCodeList.Single();
            Assert.That((byCode.Code, byCode.SuburbName, byCode.MunicipalityName, byCode.StateId), Is.EqualTo((1000, "San Ángel", "Álvaro Obregón", 9)));
            // Code -1 with a state id asks for that state's postal codes; each municipality name
            // appears once.
            var byState = Ok<PostalCodeArgs>("RequestPostalCodes", () => scm.RequestPostalCodes(-1, 9)).PostalCodeList;
            Assert.That(byState.Select(p => p.MunicipalityName), Is.Unique.And.Contains("Álvaro Obregón").And.All.Not.Empty);
            // With no arguments every postal code comes back, 42 in all, not only those of state
            // 9.
            Assert.That(Ok<PostalCodeArgs>("RequestPostalCodes", () => scm.RequestPostalCodes()).PostalCodeList.Count, Is.EqualTo(42), "all, not the state's");
            // A CCT prefix is enough to find a school; this one matches exactly one.
            var school = Ok<SchoolTypeArgs>("RequestSchoolTypes", () => scm.RequestSchoolTypes("09DPR10")).SchoolTypeList.Single();
            Assert.That((school.Cct, school.SchoolName), Is.EqualTo(("09DPR1009Q", "BENITO JUÁREZ")));

            var ingredients = Ok<IngredientsArgs>("RequestIngredients", scm.RequestIngredients).IngredientList;
            Assert.That((ingredients.Count, ingredients[0].IngredientId, ingredients[0].Name), Is.EqualTo((8, 1, "Tomate")));
            var products = Ok<ProductsArgs>("RequestProducts", scm.RequestProducts).ProductList;
            Assert.That((products.Count, products[1].ProductId, products[1].CategoryId, products[1].Name), Is.EqualTo((6, 2, 3, "Guacamole")));
            Assert.That(Ok<CategoriesArgs>("RequestCategories", scm.RequestCategories).CategoryList.Select(c => c.Name), Is.EqualTo(new[] { "Ataque", "Defensa", "Energía" }));
            var recipe = Ok<RecipesArgs>("RequestRecipes", scm.RequestRecipes).RecipeList[0];
            Assert.That((recipe.RecipeId, recipe.Ingredient1Id, recipe.Ingredient2Id, recipe.ProductId, recipe.ProductName), Is.EqualTo((1, 1, 2, 1, "Salsa picante")));
            var monster = Ok<MonstersArgs>("RequestMonsters", scm.RequestMonsters).MonsterList[0];
            Assert.That((monster.MonsterId, monster.Name, monster.LevelId, monster.EnergyTotal), Is.EqualTo((1, "Alux", 1, 60)));
        }

        // Offline (server stopped): countries with their states and the questions come from Resources; a server
        // lookup fails with the network error.
        [Test]
        public void OfflineLookupsComeFromResources()
        {
            // Stop keeps GAME_SERVER_URL set, so requests still go to the same address and fail;
            // the wait lasts until the connectivity manager notices.
            GameServerFixture.Stop();
            Assert.That(GameServerFixture.RunUntil(() => !ConnectivityManager.Instance.IsConnected()));

            var countries = Ok<CountryArgs>("RequestCountries", scm.RequestCountries).CountryList;
            // From Resources, México is at index 23 and has the same 32 states the server gives.
            Assert.That((countries.Count, countries[23].Name, countries[23].States.Count), Is.EqualTo((34, "México", 32)));
            Assert.That(Ok<SecretQuestionsArgs>("RequestQuestions", scm.RequestQuestions).QuestionList.Select(q => q.QuestionId), Is.EqualTo(new[] { 1, 2, 3, 4, 5 }));
            // A lookup that only the server can answer fails with code 2, the network error.
            Assert.That(Code("RequestPostalCodes", () => scm.RequestPostalCodes(1000)), Is.EqualTo(2));
            // Restarted on the same port and store, so later tests find the server as before.
            GameServerFixture.Start();
        }
        // The Login scene's connectivity icon and no-internet panel follow the server: a login that finds no server
        // runs the connectivity check (offline icon), the panel shows while the server is down; back up, the panel hides and
        // the next check (every 300 s offline, or key T) finds it (online icon).
        [Test]
        public void ConnectivityIconAndNoInternetPanelFollowTheServer()
        {
            // One frame lets the scene's objects appear, so the Find calls below have something to
            // find.
            SceneManager.LoadScene("Login");
            EngineLoop.Step();
            var icon = GameObject.Find("ConnectivityIcon").GetComponent<ConnectivityIcon>();
            var image = icon.connectivityIcon;
            var panel = GameObject.Find("NoInternet").GetComponent<CanvasGroup>();
            // Online first: the connected sprite and a hidden panel.
            Assert.That(GameServerFixture.RunUntil(() => image.sprite == icon.connectedSprite && panel.alpha == 0f));

            GameServerFixture.Stop();
            // The PlayerHooks commands type into the fields and press the button as a player
            // would, so the login goes through the scene's own UI.
            PlayerHooks.Commands["type"](GameObject.Find("Canvas/LoginPanel/Username"), new[] { "srv_eva" });
            PlayerHooks.Commands["type"](GameObject.Find("Canvas/LoginPanel/Password"), new[] { "secret1" });
            PlayerHooks.Commands["click"](GameObject.Find("Canvas/LoginPanel/LoginButton"), new string[0]);
            // A login that cannot reach the server leaves the offline sprite, and the panel both
            // shows and blocks input.
            Assert.That(GameServerFixture.RunUntil(() => image.sprite == icon.notConnectedSprite && panel.alpha == 1f && panel.blocksRaycasts));

            GameServerFixture.Start();
            Assert.That(GameServerFixture.RunUntil(() => panel.alpha == 0f && !panel.blocksRaycasts));
            // The panel hides as soon as the server is back, but the icon stays offline until the
            // next check runs.
            Assert.That(image.sprite, Is.EqualTo(icon.notConnectedSprite));
            // Holding T for a single frame starts that check without waiting 300 s.
            Input.SetKey(KeyCode.T, true);
            EngineLoop.Step();
            Input.SetKey(KeyCode.T, false);
            Assert.That(GameServerFixture.RunUntil(() => image.sprite == icon.connectedSprite));
        }
    }
}
