/*
 * A level-select button. On Start it shows captured versus total monsters for its bestiary page
 * and unlocks once the total captured count reaches monstersToUnlock. LoadLevel loads the matching
 * "Level-N" scene.
 */
using Gallanix.BattleSystem;
using UnityEngine;
using UnityEngine.UI;

public class MenuLevelButton : MonoBehaviour {
	public Text capturedMonstersLabel;
	public GameObject lockImage;
	public int monstersToUnlock;
    public int level;

	private Button _button;

    private void Start()
    {
        capturedMonstersLabel.text = string.Format("{0}/{1}", PlayerDataManager.Instance.GetCapturedBestiaryMonsters(level).Count, MonsterManager.Instance.GetMonstersByBestiaryPage(level).Count);
        _button = GetComponent<Button>();

		// With monstersToUnlock of 5, five captured monsters unlock the button; otherwise it keeps
		// the lock state set in the scene.
		if (PlayerDataManager.Instance.CapturedMonsterSet.Count >= monstersToUnlock) {
			lockImage.SetActive(false);
			_button.interactable = true;
		}
    }

	/// <summary>
	/// Called when button is presed. Loads the corresponding level in gloabl reference
	/// </summary>
	public void LoadLevel()
    {
        // Level 1 with no captured monsters loads "Level-0" instead of "Level-1".
        if (level == 1 && PlayerDataManager.Instance.CapturedMonsterSet.Count <= 0) {
			LoadingManager.Instance.LoadLevel("Level-" + 0);
		} else {
			LoadingManager.Instance.LoadLevel("Level-" + level);
		}
    }
}
