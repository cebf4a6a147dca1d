// The parts of the level scenes (Level-0, Level-1) that other builders add beside the platforming world.
using UnityEngine;

public static partial class SceneParts
{
    // The battle (Battle, BattleManager, their panels; the "BATTLE" transition on the level's camera), in the level's canvas.
    static partial void AddBattle(Transform canvas, Camera camera);
}
