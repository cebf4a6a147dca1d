/*
 * Carries one monster id to event handlers; the field is readonly after construction.
 */
using System;

namespace Gallanix.ServerComms
{
  public class SaveCapturedMonsterArgs : EventArgs
  {

    public readonly int MonsterId;
    public SaveCapturedMonsterArgs(int monsterId)
    {
      MonsterId = monsterId;
    }
  }
}
