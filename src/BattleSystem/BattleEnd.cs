/*
 * Toggles an end-of-battle display by setting its CanvasGroup alpha and raycast blocking. Show
 * adds the awarded bits to the player's currency, sets the message, then branches. ShowComic sets
 * the same values as Hide, and ShowEndScreen makes the display visible and clickable.
 */
using TelneRen.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Gallanix.BattleSystem
{
    /// <summary>
    /// Testing script for recreating the End scene in a panel style
    /// </summary>
    public class BattleEnd : MonoBehaviour
    {
        public GameObject endScreenDisplay;
        public Text message;

        private void Start()
        {
            Hide();
        }

        public void Hide()
        {
            endScreenDisplay.GetComponent<CanvasGroup>().alpha = 0f;
            endScreenDisplay.GetComponent<CanvasGroup>().blocksRaycasts = false;
        }

        public void Show(string text, bool showComic, int awardedBits = 0)
        {
            // Currency is added before the branch, so both paths award it. The default of 0 leaves
            // the amount unchanged.
            MonoSingleton<PlayerDataManager>.Instance.CurrencyAmount += awardedBits;

            message.text = text;

            if (showComic) ShowComic();
            else ShowEndScreen();
        }

        public void ShowComic()
        {
            endScreenDisplay.GetComponent<CanvasGroup>().alpha = 0f;
            endScreenDisplay.GetComponent<CanvasGroup>().blocksRaycasts = false;
        }

        public void ShowEndScreen()
        {
            endScreenDisplay.GetComponent<CanvasGroup>().alpha = 1f;
            endScreenDisplay.GetComponent<CanvasGroup>().blocksRaycasts = true;
        }
    }
}
