/*
 * Panel based on PanelBase that slides vertically and opens when a TopBarPanel or PausePanel
 * raises `OnShowMixer`. Showing it plays the home music, resets the lab mixers and pushes the
 * player's ingredients and products into the lab sub-panels. Hiding it may stop the music, saves
 * state when no battle is running, and resets the mixers again once the hide finishes. Show and
 * hide use one-second tweens.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;
using UnityEngine.SceneManagement;
using TelneRen.UI;
using TelneRen.Utils;

public class MojiMixPanel : PanelBase
{
   
    public Gallanix.LabSystem.LabPanel labPanel;
    private TopBarPanel _topBarPanel;
    private PausePanel _pausePanel;
 
    Gallanix.GameManager _gameManagerObj;
    /// <summary>
    /// Looks up the object tagged "GameManager" lazily and caches the component once found. While
    /// none exists, it returns null and searches again on every access.
    /// </summary>
    Gallanix.GameManager GameManagerObj
    {
        get
        {
            if (_gameManagerObj == null)
            {
                GameObject gameManagerObj = GameObject.FindWithTag("GameManager");
                if (gameManagerObj != null)
                {
                    _gameManagerObj = gameManagerObj.GetComponent<Gallanix.GameManager>();
                }
            }
            return _gameManagerObj;
        }
    }

    private void OnEnable()
    {
        // Both panels are found anew on each enable; `OnDisable` unsubscribes from those same
        // cached references.
        _topBarPanel = FindObjectOfType<TopBarPanel>();
        if (_topBarPanel != null)
        {
            _topBarPanel.OnShowMixer += HandleShow;
        }

        _pausePanel = FindObjectOfType<PausePanel>();
        if (_pausePanel != null)
        {
            _pausePanel.OnShowMixer += HandleShow;
        }

        OnShowStarted += OnShowStartedHandler;
        OnHideStarted += OnHideStartedHandler;
        OnHideEnded += OnHideEndHandler;
    }

    private void OnDisable()
    {
        if (_topBarPanel != null)
        {
            _topBarPanel.OnShowMixer -= HandleShow;
        }

        if (_pausePanel != null)
        {
            _pausePanel.OnShowMixer -= HandleShow;
        }

        OnShowStarted -= OnShowStartedHandler;
        OnHideStarted -= OnHideStartedHandler;
        OnHideEnded -= OnHideEndHandler;
    }

    void OnHideStartedHandler()
    {
        StopMusic();
    }

    void OnHideEndHandler()
    {
        labPanel.ResetMixers();
    }

    void OnShowStartedHandler()
    {
        PlayMusic();
        labPanel.ResetMixers();
        UpdateInfo();
    }

    void PlayMusic()
    {
        MusicManager.Instance.PlayMusic(EMusic.HomeMusic);
    }

    void StopMusic()
    {
        // Music stops only when the active scene's name contains "Level"; elsewhere the home music
        // keeps playing.
        if (SceneManager.GetActiveScene().name.Contains("Level"))
        {
            MusicManager.Instance.StopMusic();
        }
    }

    public void HandleShow()
    {
        labPanel.UpdateTrashcanButton();
        Show(true);
    }
    
    public void HandleHide()
    {
        Debug.Log("HandleHide");

        // Saving is skipped during a battle, but it does run when no GameManager is found. Online,
        // state is saved to the server and locally with false; offline, it is saved locally with
        // true.
        if (GameManagerObj == null || !GameManagerObj.IsCurrentlyInBattle())
        {
            if(MonoSingleton<ConnectivityManager>.Instance.IsConnected())
            {
                MonoSingleton<SaveStateManager>.Instance.SaveToServer(); 
                MonoSingleton<SaveStateManager>.Instance.SaveLocally(false);
            }
            else
            {
                MonoSingleton<SaveStateManager>.Instance.SaveLocally(true);
            }
           
        }

        Hide(true);
    }

    public void RemovePause()
    {
        // Unlike `HandleHide`, this needs a GameManager to exist; without one, the pause is left
        // in place.
        if (GameManagerObj != null && !GameManagerObj.IsCurrentlyInBattle() && _topBarPanel != null)
        {
            _topBarPanel.DeactivatePause();
        }
    }

    protected override IEnumerator ShowAnimation()
    {
        // The wait matches the tween's one-second duration, so the show coroutine ends when the
        // motion does.
        CachedRectTransform.DOAnchorPosY(0, 1f).SetEase(Ease.InOutExpo);
        yield return new WaitForSeconds(1f);
    }

    protected override IEnumerator HideAnimation()
    {
        // The hidden position offsets the panel by its own height.
        CachedRectTransform.DOAnchorPosY(CachedRectTransform.rect.size.y, 1f).SetEase(Ease.InOutExpo);
        yield return new WaitForSeconds(1f);
    }

    protected override void ShowImmediate()
    {
        // Jumps to the same end position as `ShowAnimation`, without a tween.
        CachedRectTransform.anchoredPosition = new Vector2(CachedRectTransform.anchoredPosition.x, 0f);
    }

    protected override void HideImmediate()
    {
        CachedRectTransform.anchoredPosition = new Vector2(CachedRectTransform.anchoredPosition.x, CachedRectTransform.rect.size.y);
    }

    protected override void UpdateInfo()
    {
        base.UpdateInfo();

        // After the base refresh, this pushes the player's current ingredients and products into
        // the lab's sub-panels.
        labPanel.ingredentPanel.UpdateIngredients(MonoSingleton<PlayerDataManager>.Instance.Ingredients);
        labPanel.productPanel.UpdateEmojiDisplay(MonoSingleton<PlayerDataManager>.Instance.Products);
    }
}
