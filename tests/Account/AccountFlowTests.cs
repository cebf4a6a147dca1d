using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Gallanix.BattleSystem;
using Gallanix.ServerComms;
using I2.Loc;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Game.Tests.Account
{
    // The account flow from the Login scene, driven with the player's verbs, online and offline.
    public class AccountFlowTests
    {
        /// <summary>
        /// Holds the GAME_SERVER_URL value from before the test, because Start(false) overwrites
        /// that process-wide variable and later tests must not inherit it.
        /// </summary>
        string serverUrl;

        [SetUp]
        public void Clean()
        {
            // This is read before any test code changes the variable. If it was unset the value is
            // null, and restoring null in TearDown removes the variable again.
            serverUrl = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
            EngineLoop.Reset();
            // Accounts, saves and queued uploads from one test could otherwise reach the next. For
            // example, StartShowsLogin… writes its own gallanix.pendingDrawings entry and relies
            // on nothing else being queued.
            PlayerPrefs.DeleteAll();
        }

        [TearDown]
        public void Restore()
        {
            EngineLoop.Reset();
            // MainMenuSettingsPersist… turns the sound off through SoundToggle, leaving the volume
            // at 0, so it is set back here.
            AudioListener.volume = 1f;
            Environment.SetEnvironmentVariable("GAME_SERVER_URL", serverUrl);
        }

        // Online: the shared server stand-in; offline: a loopback port where nothing listens.
        static void Start(bool online)
        {
            if (online)
                GameServerFixture.Start();
            else
                Environment.SetEnvironmentVariable("GAME_SERVER_URL", "http://127.0.0.1:9/");
            SceneManager.LoadScene("Login");
            // Online, the condition is true at once, so Until returns after its first step.
            // Offline, it steps for up to 10 s until ConnectivityManager stops reporting a
            // connection, which gives offline tests a known state before they act.
            Assert.That(Until(() => online || !ConnectivityManager.Instance.IsConnected()), "connectivity checked");
            // The result of the wait is ignored; it only runs about 0.2 s of frames so the scene
            // can finish starting.
            Wait(0.2f);
        }

        // Frames until the condition holds, giving server replies real time to arrive.
        static bool Until(Func<bool> condition, float seconds = 10f)
        {
            // The deadline is wall-clock time, not engine time, so a slow frame uses up part of
            // the budget.
            var end = DateTime.UtcNow.AddSeconds(seconds);
            // One step always runs before the first check, so the condition is never judged on a
            // frame nobody has advanced. The method returns true as soon as the condition holds.
            // It returns false once the deadline passes while the condition is still false; with
            // the default 10 s, that is about 10 s of frames with a 1 ms sleep between them.
            for (EngineLoop.Step(); !condition(); EngineLoop.Step())
            {
                if (DateTime.UtcNow > end) return false;
                Thread.Sleep(1);
            }
            return true;
        }

        /// <summary>
        /// The condition is never true, so this runs frames for the given wall time and throws away
        /// the false result.
        /// </summary>
        static void Wait(float seconds) => Until(() => false, seconds);

        /// <summary>
        /// Returns the first GameObject with that name among all Transforms found, or null if there
        /// is none. Several tests use the null result to check that a panel or object is gone. With
        /// duplicate names, whichever one the search lists first wins.
        /// </summary>
        static GameObject Find(string name) => Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).FirstOrDefault(g => g.name == name);
        /// <summary>
        /// Counts as shown only if every CanvasGroup on the object and its parents is nearly
        /// opaque, so a panel still fading in counts as hidden. An object with no CanvasGroup above
        /// it counts as shown.
        /// </summary>
        static bool Shown(string name) => Find(name) is GameObject g && g.GetComponentsInParent<CanvasGroup>().All(c => c.alpha > 0.99f);
        /// <summary>
        /// Uses Selectable.IsInteractable, which also checks parent CanvasGroups. It throws if the
        /// object or its Selectable is missing, so it should only be called once the object is
        /// known to exist.
        /// </summary>
        static bool Interactable(string name) => Find(name).GetComponent<Selectable>().IsInteractable();
        static string Text(string name) => Find(name).GetComponent<Text>().text;
        static string Scene => SceneManager.GetActiveScene().name;
        /// <summary>
        /// "u" plus the first 8 hex digits of a new Guid, 9 characters in all. Online tests use it
        /// so each run registers a name not already stored on the shared server.
        /// </summary>
        static string NewName() => "u" + Guid.NewGuid().ToString("N").Substring(0, 8);

        static string Do(string verb, string name, params string[] args)
        {
            // Fails with the object's name as the message, rather than passing null into the
            // command.
            Assert.That(Find(name), Is.Not.Null, name);
            // An unknown verb throws from the dictionary lookup. The command receives the object
            // and the extra arguments, such as the text to type or the option to choose.
            var reply = PlayerHooks.Commands[verb](Find(name), args);
            // One frame after the action lets the handlers' effects show before the test checks
            // them.
            EngineLoop.Step();
            return reply;
        }
        static string Click(string name) => Do("click", name);
        static void Type(string name, string text) => Do("type", name, text);
        static void Choose(string name, string option) => Do("choose", name, option);

        // The popup's text once it shows, closed with its OK (a dialogue's yes) button.
        static string Alert()
        {
            PopupPanel popup = null;
            // The condition assigns popup as it searches, so once Until succeeds the variable
            // holds the popup that became nearly opaque.
            Assert.That(Until(() => (popup = Object.FindObjectOfType<PopupPanel>()) != null && popup.CachedCanvasGroup.alpha > 0.99f), "popup shown");
            var text = popup.popupText.text;
            // The text is read before clicking, because dismissing the popup may remove or change
            // it.
            Click("SuccessButton");
            // 0.6 s of frames lets the popup close before the next action. Without them, a
            // following Alert could find the old popup again.
            EngineLoop.Run(0.6f);
            return text;
        }

        /// <summary>
        /// Tests compare against the localized text for the current language, never against literal
        /// wording.
        /// </summary>
        static string L(string key) => ScriptLocalization.Get(key);

        /// <summary>
        /// Expects the Login scene started by Start. Each wait covers a step that fills or unlocks
        /// itself later: the username check, the loading of questions, the country list and the
        /// cities.
        /// </summary>
        static void Wizard(string user, string password)
        {
            Click("RegisterButton");
            Type("NewUsername", user);
            // Online, the username is checked before Next opens, so clicking at once could hit a
            // closed button.
            Assert.That(Until(() => Interactable("Next")), "username free");
            Click("Next");
            Type("NewPassword", password);
            Type("ConfirmPassword", password);
            Click("Next");
            Assert.That(Until(() => Find("Questions").GetComponent<Dropdown>().options.Count > 0));
            // "Firulais" is the secret answer that the recovery test later picks from the choices.
            Type("Answer", "Firulais");
            Click("Next");
            // These Next clicks come with no input in between, for the steps that need none to
            // move on.
            Click("Next");
            Click("Next");
            Click("Next");
            Click("Gender_f");
            Click("Next");
            Assert.That(Until(() => Interactable("Country")));
            Choose("Country", "México");
            Click("Next");
            Choose("State", "Jalisco");
            Click("Next");
            Assert.That(Until(() => Find("City").GetComponent<Dropdown>().options.Count > 0));
            Click("Next");
            Type("Cct", "14DPR0001X");
            // This last Next finishes registration; callers wait for the success panel that
            // follows.
            Click("Next");
        }

        // A player registered on the server through the wizard; then a fresh start online.
        static string Registered(string password)
        {
            Start(true);
            var user = NewName();
            Wizard(user, password);
            // Only the online success panel counts here. If it never appears, the test fails
            // before the restart.
            Assert.That(Until(() => Find("RegistrySuccessOnline") != null));
            // After the reset, a second online Start puts the test at the login panel, with the
            // account existing on the server.
            EngineLoop.Reset();
            Start(true);
            return user;
        }

        static void LogIn(string user, string password, string scene = "StartScreen")
        {
            Type("Username", user);
            Type("Password", password);
            Click("LoginButton");
            // Without a third argument, the login is expected to land on StartScreen.
            Reach(scene);
        }

        // The scene loaded and the loading screen gone (a load asked for while it still fades out is dropped).
        static void Reach(string scene)
        {
            Assert.That(Until(() => Scene == scene), "reached " + scene);
            // The 2.5 s of frames after the scene name matches let the next action's scene load go
            // through.
            EngineLoop.Run(2.5f);
        }

        // An account on this device with a save holding the given captured monsters (server ids).
        static void LocalPlayer(string user, int id, params int[] monsters)
        {
            // The password is always "pw", which the offline tests pass to LogIn.
            LocalAccountManager.Instance.AddUser(user, "pw", id);
            var save = new SaveStateManager.SessionData { userId = id, userName = user };
            // The save gets language code "es".
            save.userData.languageCode = "es";
            foreach (var m in monsters)
                save.monsterList.Add(new SaveStateManager.MonsterElement { ID = m, bestiaryInfoPurchased = "00000" });
            // The save is keyed by user id, so for id 7 it goes to "gallanix.savestate.7", the key
            // StartScreenStarts… reads back.
            PlayerPrefs.SetString("gallanix.savestate." + id, JsonUtility.ToJson(save));
        }

        [Test]
        public void StartShowsLoginPlaysIntroMusicAndShowsConnectivity()
        {
            // Queues one pending drawing whose file does not exist, so the test can see startup
            // drop it from the queue.
            PlayerPrefs.SetString("gallanix.pendingDrawings", "{\"items\":[\"/gone/Drawings/7/1.png\"]}");
            Start(true);
            Assert.That(Until(() => LocalAccountManager.Instance.PendingDrawings.Count == 0), "a drawing whose file is gone leaves the uploads");
            Assert.That(Shown("LoginPanel") && !Shown("ForgotPasswordPanel") && Find("Registry") == null);
            Assert.That(Object.FindObjectOfType<MusicManager>().IsMusicPlaying(EMusic.IntroMusic));
            Assert.That(Find("ConnectivityIcon").GetComponent<Image>().sprite.name, Is.EqualTo("Online"));
            // The reset lets a single test open the Login scene a second time, this time offline,
            // to compare the connectivity icon.
            EngineLoop.Reset();
            Start(false);
            Assert.That(Find("ConnectivityIcon").GetComponent<Image>().sprite.name, Is.EqualTo("Offline"));
        }

        [Test]
        public void WizardRegistersOnTheServerAndPlayLogsIn()
        {
            Start(true);
            var user = NewName();
            Wizard(user, "abcd");
            Assert.That(Until(() => Find("RegistrySuccessOnline") != null) && Find("Connected") != null);
            Click("Play");
            Assert.That(Until(() => Scene == "StartScreen"));
            Assert.That(LocalAccountManager.Instance.GetUserId(user), Is.GreaterThan(0));
            Assert.That(PlayerDataManager.Instance.userName, Is.EqualTo(user));

            EngineLoop.Reset();
            // A fresh online start reuses the name just registered, so the username step must find
            // it taken on the server.
            Start(true);
            Click("RegisterButton");
            Type("NewUsername", user);
            Assert.That(Until(() => Find("Wrong") != null), "taken on the server");
            Assert.That(Text("Feedback"), Is.EqualTo(L("REGISTRY/Registry/USERNAME_TAKEN")));
            Assert.That(Interactable("Next"), Is.False);
        }

        [Test]
        public void WizardOfflineKeepsTheAccountOnTheDeviceAndQueuesIt()
        {
            Start(false);
            var user = NewName();
            Wizard(user, "abcd");
            Assert.That(Find("RegistrySuccessOffline") != null && Find("NotConnected") != null);
            // An account registered offline gets the local id -100, and its server registration
            // waits in PendingToServerRegister under that key.
            Assert.That(LocalAccountManager.Instance.GetUserId(user), Is.EqualTo(-100));
            var queued = LocalAccountManager.Instance.PendingToServerRegister[-100];
            Assert.That((queued.username, queued.gender, queued.countryId, queued.schoolCCT), Is.EqualTo((user, "f", 24, "14DPR0001X")));
            // The handler list behind OnRequestPostalCodesSuccess is private, so it is read
            // through reflection. It is null when nothing is subscribed.
            var postalCodes = (Delegate)typeof(ServerCommsManager).GetField("OnRequestPostalCodesSuccess", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ServerCommsManager.Instance);
            // Passes when no subscribed handler belongs to a RegistryMunicipalatyStep.
            Assert.That(postalCodes == null || !postalCodes.GetInvocationList().Any(d => d.Target is RegistryMunicipalatyStep), "the city step left hears no postal codes");
            Click("Play");
            Assert.That(Until(() => Scene == "StartScreen"));
        }

        [Test]
        public void WizardStepsKeepNextClosedUntilTheirRulesHold()
        {
            Start(false);
            // A local account named "taken", with id 5, lets the offline name check report a
            // clash.
            LocalAccountManager.Instance.AddUser("taken", "x", 5);
            Click("RegisterButton");
            // "ab" is rejected, so Next stays closed.
            Type("NewUsername", "ab");
            Assert.That(Interactable("Next"), Is.False);
            Type("NewUsername", "taken");
            Assert.That(Text("Feedback"), Is.EqualTo(L("REGISTRY/Registry/USERNAME_TAKEN")));
            Type("NewUsername", "freeone");
            Click("Next");
            Type("NewPassword", "abc");
            Type("ConfirmPassword", "abx");
            // Each password field shows its error in a child Text.
            Assert.That(Find("NewPassword").GetComponentInChildren<Text>().text, Is.EqualTo(L("REGISTRY/Registry/PASSWORD_TOO_SHORT")));
            Assert.That(Find("ConfirmPassword").GetComponentInChildren<Text>().text, Is.EqualTo(L("REGISTRY/Registry/PASSWORDS_DO_NOT_MATCH")));
            Assert.That(Interactable("Next"), Is.False);
            Type("NewPassword", "abcd");
            Type("ConfirmPassword", "abcd");
            Click("Next");
            // A one-letter answer keeps Next closed, while "ab" opens it.
            Type("Answer", "a");
            Assert.That(Interactable("Next"), Is.False);
            Type("Answer", "ab");
            Click("Next");
            Click("Next");
            Click("Next");
            Click("Next");
            Assert.That(Interactable("Next"), Is.False, "no gender chosen");
            Click("Gender_m");
            Assert.That(Interactable("Next"));
        }

        [Test]
        public void RegisterPanelShowsEmptyFieldErrorsThenRegistersOffline()
        {
            Start(false);
            Click("RegisterPanelButton");
            Assert.That(Until(() => Find("RegQuestions").GetComponent<Dropdown>().options.Count > 0));
            Type("RegUsername", "eva");
            Type("RegPassword", "abc");
            Assert.That(Find("PasswordError"), Is.Not.Null);
            Type("RegPassword", "abcdef");
            Type("RegConfirm", "abcdefg");
            Assert.That(Find("ConfirmError"), Is.Not.Null);
            Type("RegConfirm", "abcdef");
            Type("RegAnswer", "Perro");
            // Typing an answer and then clearing it checks that an empty answer, not just an
            // untouched one, blocks the first page.
            Type("RegAnswer", "");
            Click("Step1Next");
            Assert.That(Find("AnswerError") != null && !Shown("SecondStep"), "empty answer stops the first page");
            Type("RegAnswer", "Perro");
            Click("Step1Next");
            // Half a second of frames lets the page change finish before Shown is checked.
            EngineLoop.Run(0.5f);
            Assert.That(Shown("SecondStep") && !Interactable("Step2Next"));
            Click("Gender_m");
            Choose("RegCountry", "México");
            Choose("RegState", "Oaxaca");
            Click("Step2Next");
            EngineLoop.Run(0.5f);
            Assert.That(Shown("FinalStep"));
            Assert.That(LocalAccountManager.Instance.CheckUserLogin("eva", "abcdef"));
            // The state is chosen without choosing a town, and the queued record still carries its
            // only town.
            Assert.That(LocalAccountManager.Instance.PendingToServerRegister[-100].town, Is.EqualTo("Oaxaca de Juárez"), "the state's one town");
        }

        [Test]
        public void RegisterPanelRegistersWithTheCountryLeftUnchosen()
        {
            Start(false);
            Click("RegisterPanelButton");
            Assert.That(Until(() => Find("RegQuestions").GetComponent<Dropdown>().options.Count > 0));
            Type("RegUsername", "eva");
            Type("RegPassword", "abcdef");
            Type("RegConfirm", "abcdef");
            Type("RegAnswer", "Perro");
            Click("Step1Next");
            Click("Gender_m");
            Click("Step2Next");
            // With no country chosen, the queued record carries -1.
            Assert.That(LocalAccountManager.Instance.PendingToServerRegister[-100].countryId, Is.EqualTo(-1));
        }

        // Online, the postal code's one municipality is the town the server gets (not the state's first, chosen before).
        [Test]
        public void RegisterPanelSendsThePostalCodesTown()
        {
            Start(true);
            var user = NewName();
            Click("RegisterPanelButton");
            Assert.That(Until(() => Find("RegQuestions").GetComponent<Dropdown>().options.Count > 0));
            Type("RegUsername", user);
            Type("RegPassword", "abcdef");
            Type("RegConfirm", "abcdef");
            Type("RegAnswer", "Gato");
            // Waits for more than one country option, because Choose needs the list filled before
            // it can select México.
            Assert.That(Until(() => Interactable("Step1Next") && Find("RegCountry").GetComponent<Dropdown>().options.Count > 1));
            Click("Step1Next");
            Click("Gender_f");
            Choose("RegCountry", "México");
            // The options list is captured once. The checks below rely on the dropdown clearing
            // and refilling this same list object, as ClearOptions does.
            var towns = Find("RegCity").GetComponent<Dropdown>().options;
            Assert.That(Until(() => towns.Count == 1 && towns[0].text == "Aguascalientes"), "the first state's towns");
            Choose("RegState", "Jalisco");
            Assert.That(Until(() => towns.Count == 3));
            // Entering a postal code narrows Jalisco's three towns to one.
            Type("RegPostalCode", "45010");
            Assert.That(Until(() => towns.Count == 1 && towns[0].text == "Zapopan"));
            Click("Step2Next");
            Assert.That(Until(() => Shown("FinalStep")));
            Assert.That((string)GameServerFixture.StoredUser(user)["town"], Is.EqualTo("Zapopan"));
        }

        [Test]
        public void LoginAlertsOnEmptyFieldsAndWrongPasswordThenLoadsTheServerSave()
        {
            var user = Registered("abcd");
            // The empty fields are checked in order: the username first, then the password.
            Click("LoginButton");
            Assert.That(Alert(), Is.EqualTo(L("UI/Login/ENTER_USERNAME")));
            Type("Username", user);
            Click("LoginButton");
            Assert.That(Alert(), Is.EqualTo(L("UI/Login/ENTER_PASSWORD")));
            Type("Password", "wrong");
            Click("LoginButton");
            // A wrong password for an account that exists gives ERR_204.
            Assert.That(Alert(), Is.EqualTo(L("ErrorMessages/ERR_204")));
            LogIn(user, "abcd");
            Assert.That(SaveStateManager.Instance.PlayerSessionData.userName, Is.EqualTo(user));
            // The id must match the local record and be positive, which is the server id rather
            // than an offline one.
            Assert.That(SaveStateManager.Instance.PlayerSessionData.userId, Is.EqualTo(LocalAccountManager.Instance.GetUserId(user)).And.GreaterThan(0));
        }

        [Test]
        public void OfflineLoginChecksTheLocalAccountAndLoadsItsSave()
        {
            Start(false);
            LocalPlayer("lola", 7, 1, 2);
            Type("Username", "nadie");
            Type("Password", "x");
            Click("LoginButton");
            // Offline, an unknown name gives ERR_203_OFFLINE. The password "x" is still in its
            // field for the next attempt, which therefore gives ERR_204.
            Assert.That(Alert(), Is.EqualTo(L("ErrorMessages/ERR_203_OFFLINE")));
            Type("Username", "lola");
            Click("LoginButton");
            Assert.That(Alert(), Is.EqualTo(L("ErrorMessages/ERR_204")));
            LogIn("lola", "pw");
            Assert.That(PlayerDataManager.Instance.CapturedMonsterSet.Select(m => m.ID), Is.EquivalentTo(new[] { "M_01", "M_02" }));
        }

        [Test]
        public void RecoveryChecksEmojiAndAnswerThenSavesTheNewPassword()
        {
            var user = Registered("abcd");
            Click("ForgotPasswordButton");
            Type("RecoverUsername", user);
            Click("RecoverChooseEmoji");
            // The first pick, Emoji 5, is the one the server rejects with ERR_502; Emoji 1 passes.
            Click("Emoji 5");
            Click("CheckUsernameButton");
            Assert.That(Alert(), Is.EqualTo(L("ErrorMessages/ERR_502")));
            Click("RecoverChooseEmoji");
            Click("Emoji 1");
            Click("CheckUsernameButton");
            Assert.That(Until(() => Find("Answers") != null));
            // Picks any offered answer other than the one Wizard typed, so validation must fail.
            Choose("AnswerChoice", Find("AnswerChoice").GetComponent<Dropdown>().options.First(o => o.text != "Firulais").text);
            Click("ValidateButton");
            Assert.That(Alert(), Is.EqualTo(L("UI/Recovery/WRONG_INFO")));
            Choose("AnswerChoice", "Firulais");
            Click("ValidateButton");
            Type("RecoverPassword", "abc");
            // A short password shows its error and keeps RecoverButton closed.
            Assert.That(Find("PasswordError") != null && !Interactable("RecoverButton"));
            Type("RecoverPassword", "secret9");
            Type("RecoverConfirm", "secret9");
            Click("RecoverButton");
            Assert.That(Until(() => Shown("LoginPanel")), "back at the login panel");
            LogIn(user, "secret9");
        }

        [Test]
        public void StartScreenStartsANewGameOrContinuesToTheMainMenu()
        {
            Start(false);
            LocalPlayer("lola", 7, 1, 2);
            LogIn("lola", "pw");
            Click("NewGameButton");
            // Starting a new game warns first, and then empties both the captured set and the
            // stored save.
            Assert.That(Alert(), Is.EqualTo(L("UI/MainMenu/NEW_GAME_WARNING")));
            Assert.That(PlayerDataManager.Instance.CapturedMonsterSet, Is.Empty);
            Assert.That(PlayerPrefs.GetString("gallanix.savestate.7"), Does.Contain("\"monsterList\":[]"));
            EngineLoop.Run(3f);
            // With nothing captured, the new-game button no longer appears once the screen has
            // refreshed.
            Assert.That(Find("NewGameButton"), Is.Null, "nothing captured: no new game");
            Click("ContinueButton");
            Reach("MainMenu");
        }

        [Test]
        public void MainMenuLevelsOpenByCapturedMonstersThroughTheLoadingScreen()
        {
            Start(false);
            LocalPlayer("lola", 7);
            LogIn("lola", "pw");
            // Five captured monsters are added after login. With them, the main menu opens Level1
            // and Level2 and keeps Level3 locked.
            for (int i = 0; i < 5; i++)
            {
                var monster = ScriptableObject.CreateInstance<MonsterData>();
                monster.ID = "M_9" + i;
                PlayerDataManager.Instance.AddCapturedMonster(monster);
            }
            Click("ContinueButton");
            Reach("MainMenu");
            Assert.That(new[] { 1, 2, 3 }.Select(n => Interactable("Level" + n)), Is.EqualTo(new[] { true, true, false }));
            Assert.That(Find("Level3").transform.Find("Lock").gameObject.activeSelf);
            // Clearing the captured set before the click sends Level1 to the tutorial scene.
            PlayerDataManager.Instance.CapturedMonsterSet.Clear();
            Click("Level1");
            Assert.That(Until(() => Shown("LoadingScreen(Clone)")));
            Assert.That(Until(() => Scene == "Level-0"), "the tutorial while nothing is captured");
        }

        [Test]
        public void MainMenuSettingsPersistAndLogOutReturnsToLogin()
        {
            Start(false);
            LocalPlayer("lola", 7);
            LogIn("lola", "pw");
            Click("ContinueButton");
            Reach("MainMenu");
            Click("SettingsButton");
            Click("SoundToggle");
            Choose("LanguageDropdown", "1");
            // The settings take effect at once: the listener volume, the saved Volume key and the
            // language code.
            Assert.That((AudioListener.volume, PlayerPrefs.GetInt("Volume"), LocalizationManager.CurrentLanguageCode), Is.EqualTo((0f, 0, "en")));
            Click("CloseButton");
            Click("LogoutButton");
            Assert.That(Alert(), Is.EqualTo(L("UI/MainMenu/LOGOUT_WARNING")).And.StartWith("Are you sure"));
            Assert.That(Until(() => Scene == "Login" && Shown("LoginPanel")));
            // No object tagged PersinstantUI remains after logging out.
            Assert.That(GameObject.FindWithTag("PersinstantUI"), Is.Null);

            EngineLoop.Reset();
            Start(false);
            LogIn("lola", "pw");
            // The language choice survives the restart, but the Volume key is back at 1.
            Assert.That((PlayerPrefs.GetInt("Volume"), LocalizationManager.CurrentLanguageCode), Is.EqualTo((1, "en")), "the login screen turns the sound on");
        }

        [Test]
        public void MainMenuWithNoVolumeSavedKeepsTheSoundOn()
        {
            // Nothing has saved a Volume key in this test, so the main menu opened directly must
            // leave the listener at full volume.
            SceneManager.LoadScene("MainMenu");
            EngineLoop.Run(1f);
            Assert.That(AudioListener.volume, Is.EqualTo(1f));
        }

        [Test]
        public void OfflineAccountAndSaveSurviveARestartAndReachTheServer()
        {
            Start(false);
            var user = NewName();
            Wizard(user, "abcd");
            Click("Play");
            Reach("StartScreen");
            PlayerDataManager.Instance.CurrencyAmount = 33;
            // A checkpoint is recorded by hand, then saved locally, so the test can see both
            // survive the restart.
            SaveStateManager.Instance.PlayerSessionData.checkPointDict["Level-1"] = new SaveStateManager.CheckpointInfo("Level-1", 1, 2); // as passing checkpoint 2 does
            SaveStateManager.Instance.SaveLocally(true); // as leaving the game offline does

            EngineLoop.Reset();
            Start(true);
            // An online restart uploads the queued registration; the local id turning positive
            // shows it arrived.
            Assert.That(Until(() => LocalAccountManager.Instance.GetUserId(user) > 0), "registration uploaded");
            int id = LocalAccountManager.Instance.GetUserId(user);
            Assert.That(DateTime.Parse((string)GameServerFixture.StoredUser(user)["user_data"]["register_at"]), Is.EqualTo(DateTime.Now).Within(5).Minutes, "registered offline now");
            // The save stored under the offline id -100 is removed from PlayerPrefs.
            Assert.That(PlayerPrefs.HasKey("gallanix.savestate.-100"), Is.False);
            // The save upload counts as finished once PendingToServerSet is empty.
            Assert.That(Until(() => LocalAccountManager.Instance.PendingToServerSet.Count == 0), "save uploaded");
            LogIn(user, "abcd");
            // After logging in, the server id and the 33 coins are both back.
            Assert.That((PlayerDataManager.Instance.userId, PlayerDataManager.Instance.CurrencyAmount), Is.EqualTo((id, 33)));
            Assert.That(SaveStateManager.Instance.PlayerSessionData.checkPointDict["Level-1"].checkPointId, Is.EqualTo(2), "the checkpoint reached the server");
        }
    }
}
