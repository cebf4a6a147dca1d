/*
 * Start screen that plays the intro music 2.2 seconds after each enable and loads the main menu. A
 * confirmed new game resets the session data and reloads this scene. The new-game button is turned
 * off whenever no monsters have been captured.
 */
using TelneRen.UI;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using TelneRen.Utils;

public class StartScreenPanel : PanelBase
{
    [SerializeField] private GameObject _newGameButton;

    public void LoadMainMenu()
    {
        LoadingManager.Instance.LoadLevel("MainMenu");
    }

    protected override void Init()
    {
    }

    void OnEnable(){
        Invoke("PlayMusic", 2.2f);
    }

    void PlayMusic(){
        MusicManager.Instance.PlayMusic(EMusic.IntroMusic);
    }

    public void ShowNewGameDialogue()
    {
        PopupManager.Instance.ShowDialogue(ScriptLocalization.Get("UI/MainMenu/NEW_GAME_WARNING"), StartNewGame);
    }

    private void StartNewGame()
    {
        SaveStateManager.Instance.ResetSessionData();
        LoadingManager.Instance.LoadLevel("StartScreen");
    }

    protected override void ShowImmediate()
    {
        if(PlayerDataManager.Instance.GetCapturedMonsters().Count <= 0)
        {
            _newGameButton.SetActive(false);
            Debug.Log("apagar nuevo juego");
        }
    }

    /// <summary>
    /// Runs the same check on hide as on show; neither path turns the button back on.
    /// </summary>
    protected override void HideImmediate()
    {
        if(PlayerDataManager.Instance.GetCapturedMonsters().Count <= 0)
        {
            _newGameButton.SetActive(false);
            Debug.Log("apagar nuevo juego");
        }
    }
}
