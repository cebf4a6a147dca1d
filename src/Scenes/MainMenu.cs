// The "MainMenu" scene (the apps, the level buttons, log out) with its persistent UI loader, and the
// account's panel in the persistent UI: settings (sound and language).
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

public static partial class SceneParts
{
    [SceneBuilder("MainMenu")]
    public static void MainMenu()
    {
        var canvas = Canvas("Canvas").transform;
        var menu = Ui("MainMenu", canvas, 0f, 0f, 1280f, 720f).gameObject.AddComponent<MainMenuPanel>();
        Button("MojiMixButton", menu.transform, "MojiMix", menu.ShowMojiMix, -450f, 250f);
        Button("BestiaryButton", menu.transform, "Bestiario", menu.ShowBestiary, -225f, 250f);
        Button("ClosetButton", menu.transform, "Clóset", menu.ShowCloset, 0f, 250f);
        Button("DrawingButton", menu.transform, "Dibujo", menu.ShowDrawing, 225f, 250f);
        Button("InfoButton", menu.transform, "Info", menu.ShowInfo, 450f, 250f);
        Button("SettingsButton", menu.transform, "Ajustes", menu.ShowSettings, 450f, -280f);
        Button("LogoutButton", menu.transform, "Salir", menu.LogOut, -450f, -280f);
        // Level n is open from the game's count of captured monsters for it.
        for (int level = 1; level <= SaveStateManager.MonstersRequiredToUnlockLevel.Count; level++)
        {
            // Button x is -500 + 200 * level, so level 1 sits at -300 and level 2 at -100.
            var button = Button("Level" + level, menu.transform, "Nivel " + level, null, -500f + 200f * level, 0f, 160f, 160f);
            var levelButton = button.gameObject.AddComponent<MenuLevelButton>();
            levelButton.level = level;
            // Levels count from 1 and the list from 0, hence level - 1.
            levelButton.monstersToUnlock = SaveStateManager.MonstersRequiredToUnlockLevel[level - 1];
            levelButton.capturedMonstersLabel = Label("Captured", button.transform, "", 0f, -50f, 160f);
            levelButton.lockImage = Image("Lock", button.transform, 0f, 20f, 60f, 60f, "UI/MainMenu/Lock").gameObject;
            // Every level button starts non-interactable, with its lock image shown.
            button.interactable = false;
            button.onClick.AddListener(levelButton.LoadLevel);
        }
        MainCamera("DRAWING"); // the drawing screen turns from it (Drawing.StartShowDrawingCoroutine)
        PersistentUILoader();
    }

    // Settings: the sound toggle (on = muted) and the language list; opened from the main menu or the pause hub.
    static partial void AddAccountPanels(Transform canvas)
    {
        var settings = HiddenPanel<SettingsPanel>("SettingsPanel", canvas);
        Label("Title", settings.transform, "Ajustes", 0f, 200f);
        Label("SoundLabel", settings.transform, "Silencio", -100f, 80f, 200f);
        // This toggle is in no group and starts off, which means sound on.
        settings._soundToogle = Toggle("SoundToggle", settings.transform, null, false, 100f, 80f);
        // The toggle's bool is dropped, and MuteGame takes no argument.
        settings._soundToogle.onValueChanged.AddVoidListener(settings.MuteGame);
        settings.languageDropdown = Dropdown("LanguageDropdown", settings.transform, 0f, 0f);
        // HandleLanguageChange receives the selected index.
        settings.languageDropdown.onValueChanged.AddListener(settings.HandleLanguageChange);
        Button("CloseButton", settings.transform, "Cerrar", settings.HandleHide, 0f, -200f);
    }
}
