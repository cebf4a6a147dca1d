/*
 * Plays the drawing, gallery, closet, popup and pause jobs end to end in the Level-8 scene built
 * below. Every test gets a fresh account: SetUp clears PlayerPrefs, starts the game server and
 * registers a random username. Play then writes the returned id into the session and player data
 * before loading the scene. Helpers find objects by name or path and send the player's verbs
 * through PlayerHooks with one engine step after each. They poll with Until wherever the server or
 * a transition takes time.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using NUnit.Framework;
using TelneRen.Gameplay;
using TelneRen.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Game.Tests.Paint
{
    // The painting and UI jobs through the persistent UI over a level (camera with the "DRAWING" transition, the player),
    // driven with the player's verbs, against the server stand-in or with it down.
    public class PaintJobsTests
    {
        /// <summary>
        /// Play loads this scene by name; the CharacterController on "Player" is what the pause
        /// test sees disabled and enabled again.
        /// </summary>
        [SceneBuilder("Level-8")]
        public static void Level()
        {
            SceneParts.MainCamera("DRAWING");
            SceneParts.Go("Player", null, typeof(CharacterController)).tag = "Player";
            SceneParts.PersistentUILoader();
        }

        /// <summary>
        /// Set per test by SetUp; it fills the session and player ids, the offline folder name,
        /// upload names and the save-state key.
        /// </summary>
        int user;

        [SetUp]
        public void Clean()
        {
            EngineLoop.Reset();
            PlayerPrefs.DeleteAll();
            GameServerFixture.Start();
            // "p" plus a 32-digit hex GUID gives a username no earlier test has registered.
            using var form = new MultipartFormDataContent { { new StringContent("p" + Guid.NewGuid().ToString("N")), "username" }, { new StringContent("pw"), "password" } };
            using var http = new HttpClient();
            http.DefaultRequestHeaders.Add("X-Gallanix-App-Token", "YOUR_APP_TOKEN");
            // Start() also returns the server's base address, to which the endpoint path is
            // appended.
            var reply = http.PostAsync(GameServerFixture.Start() + "user/registry", form).Result.Content.ReadAsStringAsync().Result;
            user = JsonDocument.Parse(reply).RootElement.GetProperty("user_id").GetInt32();
        }

        [TearDown]
        public void Restore()
        {
            EngineLoop.Reset();
            // Starting the server again leaves it up for the next test even after a test stopped
            // it.
            GameServerFixture.Start();
        }

        // The level with the player logged in (as the login leaves it: id, seven avatar features) and the persistent UI up.
        void Play()
        {
            MonoSingleton<SaveStateManager>.Instance.PlayerSessionData.userId = user;
            MonoSingleton<PlayerDataManager>.Instance.userId = user;
            MonoSingleton<PlayerDataManager>.Instance.AvatarSerializedFeatures = "{\"skinFeatures\":[" + string.Join(",", Enumerable.Repeat("{\"x\":0,\"y\":0,\"z\":0,\"w\":1}", 7)) + "]}";
            SceneManager.LoadScene("Level-8");
            // The scene is ready once a Drawing exists with its container hidden; Until returns
            // false at its time limit, so a slow load fails here.
            Assert.That(Until(() => Object.FindObjectOfType<Drawing>() is Drawing d && !d.drawingContainer.activeSelf));
        }

        static bool Until(Func<bool> done, double seconds = 15) => GameServerFixture.RunUntil(done, seconds);
        static void Wait(float seconds) => EngineLoop.Run(seconds);
        /// <summary>
        /// GameObject.Find also takes hierarchy paths such as "Camiseta/NextButton"; the fallback
        /// matches plain names over the Transforms FindObjectsOfType returns, and null comes back
        /// when neither finds one.
        /// </summary>
        static GameObject Find(string name) => GameObject.Find(name) ?? Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).FirstOrDefault(g => g.name == name);
        static T Get<T>(string name) => Find(name).GetComponent<T>();
        /// <summary>
        /// An object counts as shown only if every CanvasGroup on it and its parents is almost
        /// fully opaque, so a panel still fading in reads as hidden; a missing object is not shown.
        /// </summary>
        static bool Shown(string name) => Find(name) is GameObject g && g.GetComponentsInParent<CanvasGroup>().All(c => c.alpha > 0.99f);
        static string Do(string verb, string name, params string[] args)
        {
            Assert.That(Find(name), Is.Not.Null, name);
            var reply = PlayerHooks.Commands[verb](Find(name), args);
            // The step lets the click or drag take effect before the next command or assert.
            EngineLoop.Step();
            return reply;
        }
        static void Click(params string[] names) { foreach (var name in names) Do("click", name); }
        static Color32 Pixel(string name, int x, int y) => ((Texture2D)Get<RawImage>(name).texture).GetPixel(x, y);
        static DrawingCanvas[] Frames() => Find("Frames")?.GetComponentsInChildren<DrawingCanvas>() ?? new DrawingCanvas[0];
        /// <summary>
        /// Samples pixel (400, 260) of frame i's sprite; a missing frame or sprite gives default,
        /// which never equals Red, so polls keep waiting until the painting arrives.
        /// </summary>
        static Color32 Frame(int i) => Frames().Length > i && Frames()[i].image.sprite is Sprite s ? s.texture.GetPixel(400, 260) : default;
        static readonly Color32 Red = new Color32(230, 40, 40, 255), Blue = new Color32(40, 110, 230, 255), White = new Color32(255, 255, 255, 255);

        void OpenDrawing()
        {
            Click("PauseDrawingButton");
            // After 1.2 s the drawing screen is open: its container's canvas is enabled and the
            // persistent UI's is disabled.
            Wait(1.2f);
            Assert.That((Find("DrawPad").activeInHierarchy, Get<Canvas>("DrawingContainer").enabled, Find("PersistentUI(Clone)").GetComponent<Canvas>().enabled), Is.EqualTo((true, true, false)));
            Click("Size2", "Color2", "PenButton");
            Do("drag", "DrawPad", "400", "300", "800", "300");
        }

        // Level drawing, online: closing with ink asks first (cancel keeps it); saved, it is uploaded and shows first in
        // the gallery; the random gallery shows paintings from the server.
        [Test]
        public void APaintingSavedOnlineIsUploadedAndShownFirstInTheGallery()
        {
            Play();
            OpenDrawing();
            Assert.That((Pixel("DrawPad", 400, 260), Pixel("DrawPad", 148, 260), Pixel("DrawPad", 148, 248)), Is.EqualTo((Red, Red, White)), "a round tip: the first stamp's corner stays paper");
            Click("CloseDrawingButton");
            // With ink on the pad, closing asks first through the localized CLOSE_WARNING popup.
            Assert.That(Until(() => Shown("PopupScreen(Clone)")));
            Assert.That(Get<PopupPanel>("PopupScreen(Clone)").popupText.text, Is.EqualTo(I2.Loc.ScriptLocalization.Get("UI/Drawing/CLOSE_WARNING")));
            // FailButton cancels: the popup hides and the ink stays on the pad.
            Click("FailButton");
            Wait(0.6f);
            Assert.That((Shown("PopupScreen(Clone)"), Get<EP_DrawPadRT>("DrawPad").HasDrawing()), Is.EqualTo((false, true)));

            Click("SaveButton");
            var list = MonoSingleton<PlayerDataManager>.Instance.DrawingList;
            // Polled, since the server answers asynchronously: the upload must reach DrawingList
            // and show as the gallery's first frame.
            Assert.That(Until(() => list.Count == 1 && Frame(0).Equals(Red)), "uploaded and shown");
            // The user id, an underscore and digits: for user 12, say, 12_1234.png.
            Assert.That(list[0], Does.Match($"^{user}_[0-9]+\\.png$"));
            Click("AllPaintingsButton");
            // The random gallery has 15 frames, and at least one must have loaded a painting from
            // the server.
            Assert.That(Until(() => Frames().Length == 15 && Frames().Any(f => f.image.sprite != null)));

            Wait(0.6f);
            Click("CloseGalleryButton");
            Wait(1.2f);
            Assert.That((Object.FindObjectOfType<Drawing>().drawingContainer.activeSelf, Find("PersistentUI(Clone)").GetComponent<Canvas>().enabled, Camera.main != null), Is.EqualTo((false, true, true)));
        }

        // Gallery: the player's own paintings (none yet) asked for before the random list comes, or as the random paintings
        // start downloading: no random one shows.
        [Test]
        public void ThePlayersGalleryAskedForWhileRandomPaintingsComeShowsNoneOfThem()
        {
            using var http = new HttpClient();
            http.DefaultRequestHeaders.Add("X-Gallanix-App-Token", "YOUR_APP_TOKEN");
            // Two small PNGs are posted for this user before play, so the server has paintings to
            // hand out for the random list.
            for (int i = 0; i < 2; i++)
            {
                using var form = new MultipartFormDataContent { { new StringContent(user.ToString()), "user_id" }, { new ByteArrayContent(new Texture2D(8, 8).EncodeToPNG()), "file", "9.png" } };
                http.PostAsync(GameServerFixture.Start() + "user/paints", form).Wait();
            }
            Play();
            Click("PauseDrawingButton");
            Wait(1.2f);
            Click("GalleryButton");
            Wait(1.2f);
            Click("AllPaintingsButton");
            // My paintings is clicked one step after all paintings, before the random list's
            // answer can be handled.
            Click("MyPaintingsButton");
            Wait(2f);
            // Five frames, none with a sprite: the random list arriving later must not be drawn
            // into the player's gallery.
            Assert.That(Frames().Select(f => f.image.sprite).ToArray(), Has.Length.EqualTo(5).And.All.Null, "asked for before the list came");
            var asked = false;
            // Subscribed only now, the handler clicks My paintings at the moment the random list
            // arrives, as its paintings start downloading, and records whether the hook accepted
            // the click.
            MonoSingleton<Gallanix.ServerComms.ServerCommsManager>.Instance.OnGetRandomPaintingsSuccess += (sender, args) => asked = PlayerHooks.Commands["click"](Find("MyPaintingsButton"), new string[0]) == "clicked MyPaintingsButton";
            Click("AllPaintingsButton");
            Assert.That(Until(() => asked));
            // One second lets the downloads finish, so any wrongly kept painting would have filled
            // a frame by the check.
            Wait(1f);
            Assert.That(Frames().Select(f => f.image.sprite).ToArray(), Has.Length.EqualTo(5).And.All.Null, "asked for as they download");
        }

        // Offline the painting is written under Drawings/<user>/ and shown from there (own and random galleries); with
        // the server back (the connectivity key T), it is uploaded and the file removed.
        [Test]
        public void APaintingSavedOfflineIsWrittenAndUploadedWhenTheServerIsBack()
        {
            // Stopped before Play so the game starts offline; the wait makes sure
            // ConnectivityManager has noticed before anything is saved.
            GameServerFixture.Stop();
            Play();
            Assert.That(Until(() => !ConnectivityManager.Instance.IsConnected()));
            OpenDrawing();
            Click("SaveButton");
            var folder = Path.Combine(Application.persistentDataPath, "Drawings", user.ToString());
            Assert.That(Until(() => Frame(0).Equals(Red)), "shown from the file");
            // Single() fails on zero or several files; the one file must also be queued in
            // PendingDrawings.
            var file = Directory.GetFiles(folder).Single();
            Assert.That(LocalAccountManager.Instance.PendingDrawings.Contains(file));
            Click("AllPaintingsButton");
            Assert.That(Until(() => Frame(0).Equals(Red)));

            GameServerFixture.Start();
            // Holding T for one step asks for a connectivity check again now that the server is
            // back.
            Input.SetKey(KeyCode.T, true);
            EngineLoop.Step();
            Input.SetKey(KeyCode.T, false);
            // The upload is done only when the local file is deleted and the pending list is
            // empty.
            Assert.That(Until(() => !File.Exists(file) && LocalAccountManager.Instance.PendingDrawings.Count == 0), "uploaded");
            // The uploaded name keeps the local file name after the id: user 12 with 1234.png
            // gives a name starting 12_1234.
            Assert.That(MonoSingleton<PlayerDataManager>.Instance.DrawingList.Single(), Does.StartWith(user + "_" + Path.GetFileNameWithoutExtension(file)));
        }

        // Freestyle desk: a brush, a colour and a size paint; the eraser rubs out, a colour or a brush after it paints again.
        [Test]
        public void TheFreestyleDeskPaintsErasesAndPaintsAgain()
        {
            Play();
            Click("PauseDrawingButton");
            Wait(1.2f);
            Click("FreestyleButton");
            Wait(0.3f);
            Assert.That(Shown("FreestyleCanvas"));
            // Marker tool, Paint6 (blue), brush size 2; the chosen tool rises to local y 20.
            Click("Marker", "Paint6", "BrushSize2");
            Do("drag", "FreestyleCanvas", "300", "400", "900", "400");
            Assert.That((Pixel("FreestyleCanvas", 512, 358), Get<Image>("CurrentColor").color, Find("Marker").transform.localPosition.y), Is.EqualTo((Blue, (Color)Blue, 20f)));
            Click("Eraser");
            Do("drag", "FreestyleCanvas", "600", "400", "700", "400");
            // The eraser rises to 20, the marker drops back to -20, and the erased stretch at x
            // 512 is white again.
            Assert.That((Pixel("FreestyleCanvas", 512, 358), Find("Eraser").transform.localPosition.y, Find("Marker").transform.localPosition.y), Is.EqualTo((White, 20f, -20f)));
            Click("Crayon", "Paint2");
            Do("drag", "FreestyleCanvas", "640", "200", "640", "600");
            // The crayon's red crosses the erased gap, while (300, 358), away from the eraser's
            // drag, keeps the first blue stroke.
            Assert.That((Pixel("FreestyleCanvas", 512, 200), Pixel("FreestyleCanvas", 300, 358)), Is.EqualTo((Red, Blue)));
        }
        // Closet (a level's music turns to the home music while it is open): a variation bought with coins is worn and,
        // on close, saved; the mute toggle of the pause hub's bottom bar mutes the sounds and is kept for the next start.
        [Test]
        public void TheClosetSavesTheAvatarOnCloseAndTheMuteIsKept()
        {
            var player = MonoSingleton<PlayerDataManager>.Instance;
            // Set before Play, so the two Next clicks below can be checked to cost 20 coins, 50
            // down to 30.
            player.CurrencyAmount = 50;
            var music = MusicManager.Instance.transform;
            Play();
            Assert.That((music.Find("TiledMusicBed").GetComponent<AudioSource>().isPlaying, music.Find("TiledMusic").GetComponent<AudioSource>().isPlaying), Is.EqualTo((true, true)));
            Click("PauseClosetButton");
            Wait(1.1f);
            // While open, the closet panel sits at local y 0 and the Music source holds the
            // HomeMusic clip instead of the level's tiled music.
            Assert.That((Find("ClosetPanel").transform.localPosition.y, music.Find("Music").GetComponent<AudioSource>().clip.name), Is.EqualTo((0f, "HomeMusic")));
            Click("Camiseta/NextButton", "Camiseta/NextButton");
            // Two Next clicks reach variation 3, now shown on the scroll while variation 1 is
            // hidden.
            Assert.That((player.CurrencyAmount, PlayerHooks.Hidden(Find("Camiseta/Scroll/Content/Variation3")), PlayerHooks.Hidden(Find("Camiseta/Scroll/Content/Variation1"))), Is.EqualTo((30, false, true)));
            Click("CloseClosetButton");
            // Closing writes the per-user save state, with camiseta at w = 3.
            Assert.That(PlayerPrefs.GetString("gallanix.savestate." + user), Does.Contain("\"ID\":\"camiseta\",\"elementData\":{\"x\":0,\"y\":0,\"z\":0,\"w\":3}"));
            Wait(2.2f);
            Assert.That(music.Find("Music").GetComponent<AudioSource>().isPlaying, Is.False);

            Click("MuteToggle");
            Assert.That((TelneRen.Audio.AudioManager.Instance.mute, PlayerPrefs.GetInt("MuteSounds")), Is.EqualTo((true, 1)));
            // Reset and Play again without SetUp keeps PlayerPrefs, so the restart must read the
            // mute back.
            EngineLoop.Reset();
            Play();
            Assert.That((Get<Toggle>("MuteToggle").isOn, TelneRen.Audio.AudioManager.Instance.mute), Is.EqualTo((true, true)));
        }

        // Popups: an alert closes with its one button; a question runs the caller's action for the button pressed.
        [Test]
        public void PopupsRunTheActionOfTheButtonPressed()
        {
            var popups = MonoSingleton<PopupManager>.Instance;
            popups.ShowAlert("Hola");
            Wait(0.6f);
            // An alert has no FailButton, so Find returns null for it.
            Assert.That((Shown("Popup"), Find("FailButton"), Get<Text>("Popup/Text").text), Is.EqualTo((true, (GameObject)null, "Hola")));
            Click("SuccessButton");
            Wait(0.6f);
            Assert.That(Shown("Popup"), Is.False);
            string answer = null;
            popups.ShowDialogue("¿Salir?", () => answer = "yes", () => answer = "no");
            // No wait follows the first answer, so the second question opens straight after; the
            // answers add up as "no" then "+yes".
            Click("FailButton");
            popups.ShowDialogue("¿Salir?", () => answer += "+yes", () => answer += "+no");
            Click("SuccessButton");
            Wait(0.6f);
            Assert.That((answer, Shown("Popup")), Is.EqualTo(("no+yes", false)));
        }
        // Pause hub: the top bar's pause button stops the player and slides the hub down; its buttons raise the panels'
        // events and open the credits; resume lets the player go; the main menu button leaves with the hub closed; there the
        // drawing button opens the drawing screen.
        [Test]
        public void ThePauseHubOpensEachPanelAndGoesBackToTheMainMenu()
        {
            Play();
            var pause = Object.FindObjectOfType<PausePanel>();
            var raised = "";
            // Each event appends its letter, so the final string shows which events fired and in
            // what order.
            pause.OnShowBestiary += () => raised += "B";
            pause.OnShowMixer += () => raised += "M";
            pause.OnShowInfo += () => raised += "I";
            pause.OnShowSettings += () => raised += "S";
            pause.OnShowCloset += () => raised += "C";
            pause.OnShowDrawing += () => raised += "D";
            Click("TopBarPauseButton");
            Wait(0.6f);
            // Paused, the hub has slid to local y 0 and the player's CharacterController is off.
            Assert.That((pause.transform.localPosition.y, Get<CharacterController>("Player").enabled), Is.EqualTo((0f, false)));
            Click("PauseBestiaryButton", "PauseMixerButton", "PauseInfoButton", "PauseSettingsButton", "PauseClosetButton", "PauseDrawingButton", "CreditsButton");
            Wait(1.5f);
            Assert.That((raised, Shown("CreditsPanel")), Is.EqualTo(("BMISCD", true)));

            // A reset and a fresh Play restart the level with the same user for the resume and
            // main menu path.
            EngineLoop.Reset();
            Play();
            Click("TopBarPauseButton");
            Wait(0.6f);
            Click("ResumeButton");
            Wait(0.6f);
            Assert.That((PlayerHooks.Hidden(Find("PausePanel")), Get<CharacterController>("Player").enabled), Is.EqualTo((true, true)));
            Click("TopBarPauseButton");
            Wait(0.6f);
            Click("MainMenuButton");
            // The scene change takes more than one step, so it is polled; the hub must then
            // already be hidden.
            Assert.That(Until(() => SceneManager.GetActiveScene().name == "MainMenu"));
            Wait(0.6f);
            Assert.That(PlayerHooks.Hidden(Find("PausePanel")));
            Click("DrawingButton");
            Wait(1.2f);
            Assert.That(Find("DrawPad").activeInHierarchy, "the main menu's drawing button opens the drawing screen");
        }
    }
}
