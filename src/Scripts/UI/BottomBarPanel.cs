/*
 * Keeps the sound toggle and the AudioManager mute flag in step with the PlayerPrefs key
 * MuteSounds (1 muted, 0 not). Start reads it once with a default of 0, and ToggleMute writes it
 * back on every change.
 */
using UnityEngine;
using UnityEngine.UI;
using TelneRen.Utils;
using TelneRen.Audio;

public class BottomBarPanel : MonoBehaviour
{
    public Toggle soundToggle;

    private void Start()
    {
        int isMuted = PlayerPrefs.GetInt("MuteSounds", 0);
        bool isOn = isMuted == 1;

        soundToggle.isOn = isOn;

        MonoSingleton<AudioManager>.Instance.mute = soundToggle.isOn;
    }

    public void ToggleMute(Toggle soundToggle)
    {
        MonoSingleton<AudioManager>.Instance.mute = soundToggle.isOn;

        PlayerPrefs.SetInt("MuteSounds", MonoSingleton<AudioManager>.Instance.mute ? 1 : 0);
    }

    public void ChangeLanguage()
    {
    }

    public void Logout()
    {
    }
}
