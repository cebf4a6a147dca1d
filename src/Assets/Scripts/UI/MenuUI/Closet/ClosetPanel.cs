/*
 * Drives a slide-in panel that opens when the pause panel raises OnShowCloset. Showing it hides
 * the top bar's monster, mixer, pause button and bar, and starts the home music. Hiding it
 * restores those, saves player state to the server or locally depending on connectivity, and stops
 * the music only in scenes whose name contains "Level". UpdateInfo matches the child customization
 * panel's scroll pages and selected variations to the avatar's saved skin.
 */
using DG.Tweening;
using TelneRen;
using TelneRen.UI;
using TelneRen.Utils;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ClosetPanel : PanelBase
{
    private TopBarPanel _topBarPanel;
    private PausePanel _pausePanel;

    /// <summary>
    /// Looks up the top bar and pause panel on each enable. OnDisable removes exactly these
    /// handlers, so enable and disable must stay paired to avoid double subscription.
    /// </summary>
    private void OnEnable()
    {
        _topBarPanel = FindObjectOfType<TopBarPanel>();
        _pausePanel = FindObjectOfType<PausePanel>();

        if (_pausePanel != null)
            _pausePanel.OnShowCloset += HandleShow;

        OnShowStarted += PlayMusic;
        OnHideStarted += StopMusic;
    }

    private void OnDisable()
    {
        if (_pausePanel != null)
            _pausePanel.OnShowCloset -= HandleShow;

        OnShowStarted -= PlayMusic;
        OnHideStarted -= StopMusic;
    }

    private void PlayMusic()
    {
        MusicManager.Instance.PlayMusic(EMusic.HomeMusic);
    }

    private void StopMusic()
    {
        // Hide closet panel is a fired also by close the panels on options or pause panels so we need to check if current is inside a level
        if (SceneManager.GetActiveScene().name.Contains("Level"))
            MusicManager.Instance.StopMusic();
    }

    public void HandleShow()
    {
        Show();
        if (_topBarPanel != null)
        {
            _topBarPanel.HideMonster();
            _topBarPanel.HideMixer();
            _topBarPanel.HidePauseButton();
            _topBarPanel.HideTopBar();
        }
    }

    /// <summary>
    /// Restores the top bar, saves, then runs the base hide. Online, it saves to the server and
    /// also writes a local copy with false. Offline, it writes locally with true so the data is
    /// flagged for a later sync.
    /// </summary>
    public void HandleHide(bool animated)
    {
        if (_topBarPanel != null)
        {
            _topBarPanel.ShowMonster();
            _topBarPanel.ShowMixer();
            _topBarPanel.ShowPauseButton();
            _topBarPanel.DeactivatePause();
            _topBarPanel.ShowTopBar();
        }

        if (MonoSingleton<ConnectivityManager>.Instance.IsConnected())
        {
            //Save the data (if there are no changes needed they are not overwriten)
            MonoSingleton<SaveStateManager>.Instance.SaveToServer();
            MonoSingleton<SaveStateManager>.Instance.SaveLocally(false);
        } else
        {
            MonoSingleton<SaveStateManager>.Instance.SaveLocally(true); //Save locally, but mark it as yet to sync
        }

        base.Hide(animated);
    }

    protected override IEnumerator ShowAnimation()
    {
        CachedRectTransform.DOAnchorPosY(0, 1f, false).SetEase(Ease.OutQuint);
        yield return new WaitForSeconds(1f);
    }

    protected override IEnumerator HideAnimation()
    {
        // Moves the anchored Y by the panel's own height. HideImmediate uses the same offset, and
        // both show paths return Y to 0.
        CachedRectTransform.DOAnchorPosY(CachedRectTransform.rect.size.y, 1f).SetEase(Ease.OutQuint);
        yield return new WaitForSeconds(1);
    }

    protected override void ShowImmediate()
    {
        CachedRectTransform.anchoredPosition = new Vector2(CachedRectTransform.anchoredPosition.x, 0);
    }

    protected override void HideImmediate()
    {
        CachedRectTransform.anchoredPosition = new Vector2(CachedRectTransform.anchoredPosition.x, CachedRectTransform.rect.size.y);
    }

    /// <summary>
    /// Declared with new rather than override, so only calls through a ClosetPanel reference reach
    /// HandleHide. A call through a PanelBase reference runs the base Hide directly and skips the
    /// top bar restore and the saving.
    /// </summary>
    public new void Hide(bool animated)
    {
        HandleHide(animated);
    }

    protected override void UpdateInfo()
    {
        CustomizationPanel customizationPanel = transform.Find("Customization Panel").GetComponent<CustomizationPanel>();
        if (customizationPanel.avatar.skin != null)
        {
            for (int i = 0; i < customizationPanel.avatarElements.Count; i++)
            {
                Transform scrollSnap = customizationPanel.avatarElements[i].transform.Find("Scroll");
                if (scrollSnap != null)
                {
                    // The saved vartiationIndex is reduced by one before use, and SetPage receives
                    // that unclamped value. The clamp on the next line keeps the element's own
                    // index inside its variation list: a saved 0 becomes -1 and clamps to 0, and a
                    // saved 9 with 4 variations clamps to 3.
                    scrollSnap.GetComponent<ScrollSnapRect>().SetPage(customizationPanel.avatar.skin.featureData[i].vartiationIndex - 1);
                    customizationPanel.avatarElements[i].variationIndex = Mathf.Clamp(customizationPanel.avatar.skin.featureData[i].vartiationIndex - 1, 0, customizationPanel.avatarElements[i].elementVariations.Count - 1);
                    customizationPanel.avatarElements[i].SetActiveElement();
                }
            }
        }

        customizationPanel.UpdatePrices();
    }
}
