/*
 * The coin label follows PlayerDataManager. It subscribes while the bar is enabled and refreshes
 * at once, so it shows the current amount without waiting for a change. Each button handler only
 * raises its callback, and nothing happens when no listener is set. Each Show/Hide pair toggles
 * one object's active flag.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TelneRen.Extensions;

/// <summary>
/// Bar over the levels: coins, the mixer and bestiary buttons and the pause button.
/// The apps listen to its events; the icons are where collected coins and ingredients fly to.
/// </summary>
public class TopBarPanel : MonoBehaviour
{
    /// <summary>
    /// These are public delegate fields, not events, so a listener that assigns with = replaces
    /// every earlier one.
    /// </summary>
    public Action OnShowMixer;
    public Action OnShowBestiary;
    public Action OnShowPause;
    public Action OnHidePause;

    public GameObject topBar;
    public GameObject monsterButton;
    public GameObject mixerButton;
    public GameObject pauseButton;

    public GameObject mixerIcon;
    public GameObject currencyIcon;
    public Text currencyLabel;

    private void OnEnable()
    {
        // Subscribe first, then draw the current amount, so a change made afterwards is not
        // missed.
        PlayerDataManager.Instance.OnCurrencyUpdated += HandleCurrencyUpdated;
        HandleCurrencyUpdated(PlayerDataManager.Instance.CurrencyAmount);
    }

    private void OnDisable()
    {
        // OnEnable has no such check, so PlayerDataManager must exist whenever the bar is enabled.
        if (PlayerDataManager.Instance != null)
        {
            PlayerDataManager.Instance.OnCurrencyUpdated -= HandleCurrencyUpdated;
        }
    }

    private void HandleCurrencyUpdated(int currency)
    {
        currencyLabel.text = currency.ToString();
    }

    // Buttons
    public void ActivateMixer()
    {
        OnShowMixer.SafeInvoke();
    }

    public void ActivateBestiary()
    {
        OnShowBestiary.SafeInvoke();
    }

    /// <summary>
    /// Showing and hiding the pause use separate callbacks; nothing here tracks whether the game is
    /// paused.
    /// </summary>
    public void ActivatePause()
    {
        OnShowPause.SafeInvoke();
    }

    public void DeactivatePause()
    {
        OnHidePause.SafeInvoke();
    }

    // Visibility
    public void ShowTopBar()
    {
        topBar.SetActive(true);
    }

    public void HideTopBar()
    {
        topBar.SetActive(false);
    }

    public void ShowMonster()
    {
        monsterButton.SetActive(true);
    }

    public void HideMonster()
    {
        monsterButton.SetActive(false);
    }

    public void ShowMixer()
    {
        mixerButton.SetActive(true);
    }

    public void HideMixer()
    {
        mixerButton.SetActive(false);
    }

    public void ShowPauseButton()
    {
        pauseButton.SetActive(true);
    }

    public void HidePauseButton()
    {
        pauseButton.SetActive(false);
    }
}
