/*
 * Settings screen for sound and language. The mute toggle and the PlayerPrefs "Volume" value, 1
 * for sound on and 0 for muted, are kept in step, and the language dropdown is rebuilt from I2
 * Localization's language codes on each refresh. The panel opens through the PausePanel's
 * OnShowSettings event.
 */
using System.Collections.Generic;
using TelneRen.UI;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class SettingsPanel : PanelBase
{
    public Toggle _soundToogle;

    public Dropdown languageDropdown;

    private PausePanel _pausePanel;

    private List<string> languageCodeList;

    void OnEnable()
    {
        _pausePanel = FindObjectOfType<PausePanel>();
        if(_pausePanel != null)
        {
            _pausePanel.OnShowSettings += HandleShow;
        }
    }

    void OnDisable()
    {
        if(_pausePanel != null)
        {
            _pausePanel.OnShowSettings -= HandleShow;
        }
    }

    /// <summary>
    /// Applies the saved volume half a second after init through LateInit; the default is 1, sound
    /// on.
    /// </summary>
    protected override void Init()
    {
        Invoke("LateInit", 0.5f);
    }

    void Start()
    {
    }

    protected override void UpdateInfo()
    {
        base.UpdateInfo();
        languageDropdown.ClearOptions();


        languageCodeList = LocalizationManager.GetAllLanguagesCode(true, true);

        for(int i = 0; i < languageCodeList.Count; i++)
        {
            languageDropdown.options.Add(new Dropdown.OptionData(ScriptLocalization.Get("Languages/" + languageCodeList[i])));

            if(LocalizationManager.CurrentLanguageCode == languageCodeList[i])
            {
                languageDropdown.value = i;
            }
        }

        languageDropdown.RefreshShownValue();
    }

    public void LateInit()
    {
        AudioListener.volume = PlayerPrefs.GetInt("Volume", 1);
    }

    public void HandleShow()
    {
        // The toggle means muted, so a stored 0 turns it on.
        _soundToogle.isOn = PlayerPrefs.GetInt("Volume", 1) == 0 ? true : false;

        Show();
    }

    public void HandleHide()
    {
        Hide();
    }

    public void MuteGame()
    {
        AudioListener.volume = _soundToogle.isOn ? 0 : 1;
        PlayerPrefs.SetInt("Volume", _soundToogle.isOn ? 0 : 1);
        Debug.Log("Volume changed value  " + AudioListener.volume);
    }

    public void HandleLanguageChange(int index)
    {
        // The index maps into languageCodeList in the order UpdateInfo added the options.
        LocalizationManager.CurrentLanguageCode = languageCodeList[index];
    }
}
