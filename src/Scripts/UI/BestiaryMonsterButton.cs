/*
 * Drives one slot in the bestiary grid. UpdateInfo stores the monster and its owning panel, then
 * shows the icon in white if the player has captured that monster or as a black silhouette if not.
 * SetMonsterData later hands both on to the panel.
 */
using Gallanix.BattleSystem;
using UnityEngine;
using UnityEngine.UI;
using TelneRen.Utils;

public class BestiaryMonsterButton : MonoBehaviour
{
    public Image monsterIcon;

    private MonsterData monsterData;
    private BestiaryPanel bestiaryPanel;

    /// <summary>
    /// Captured state worked out by UpdateInfo and passed on to the panel by SetMonsterData.
    /// </summary>
    private bool available;

    public void UpdateInfo(MonsterData monsterData, BestiaryPanel bestiaryPanel)
    {
        this.monsterData = monsterData;
        this.bestiaryPanel = bestiaryPanel;

        monsterIcon.sprite = monsterData.bestiaryIcon;

        if (MonoSingleton<PlayerDataManager>.Instance.GetCapturedMonsters().Contains(monsterData))
        {
            monsterIcon.color = Color.white;
            available = true;
        }
        else
        {
            monsterIcon.color = Color.black;
            available = false;
        }
    }

    public void SetMonsterData()
    {
        bestiaryPanel.SetMonsterData(monsterData, available);
    }
}
