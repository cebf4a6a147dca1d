using UnityEngine;
using UnityEngine.UI;

namespace Gallanix.BattleSystem
{
    /// <summary>
    /// Receives a character name for its label and a stat that will feed a horizontal progress bar. 
    /// </summary>
    public class BattleCharacterInfo : MonoBehaviour
    {
        public Text characterNameLabel;
        public Slider characterPowerSlider;

        public void SetValues(string characterNameStr, float power)
        {
            SetCharacterName(characterNameStr);
            SetCharacterPower(power);
        }

        /// <summary>
        /// Sets character's name for the label.
        /// </summary>
        /// <param name="characterNameStr"></param>
        public void SetCharacterName(string characterNameStr)
        {
            characterNameLabel.text = characterNameStr;
        }

        /// <summary>
        /// Sets the value of the progress bar. Expects a value between 1 and 0, with 1 being 100% of the bar. 
        /// </summary>
        /// <param name="power"></param>
        public void SetCharacterPower(float power)
        {
            // Out-of-range input is clamped. Anything below full is scaled by 0.9, so 0.5 shows as
            // 0.45 and the bar reaches full only at exactly 1.
            power = Mathf.Clamp01(power);

            if (power < 1f)
            {
                power *= 0.9f;
            }

            characterPowerSlider.value = power;
        }

    }
}
