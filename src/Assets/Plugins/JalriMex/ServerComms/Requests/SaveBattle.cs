/*
 * Carries one battle id to event handlers, readonly after construction.
 */
using System;

namespace Gallanix.ServerComms
{
  public class SaveBattleArgs : EventArgs
  {

    public readonly int BattleId;
    public SaveBattleArgs(int battleId)
    {
      BattleId = battleId;
    }
  }
}
