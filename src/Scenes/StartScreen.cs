// The "StartScreen" scene, between login and the main menu: continue, or start a new game.
using UnityEngine.StandIn;

public static partial class SceneParts
{
    [SceneBuilder("StartScreen")]
    public static void StartScreen()
    {
        var canvas = Canvas("Canvas").transform;
        var start = Panel("StartScreenPanel", canvas).gameObject.AddComponent<StartScreenPanel>();
        Label("Title", start.transform, "Emotimonstruos", 0f, 200f);
        Button("ContinueButton", start.transform, "Continuar", start.LoadMainMenu, 0f, 0f);
        // The private field name must match exactly, or Set throws and the scene build fails.
        Set(start, "_newGameButton", Button("NewGameButton", start.transform, "Juego nuevo", start.ShowNewGameDialogue, 0f, -100f).gameObject);
        start.Show(false); // as the game shows a panel: its ShowImmediate hides "new game" while nothing is captured
    }
}
