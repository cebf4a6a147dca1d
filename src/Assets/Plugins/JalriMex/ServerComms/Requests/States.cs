using System;
using System.Collections.Generic;

namespace Gallanix.ServerComms
{
  public class StateArgs : EventArgs
  {
    public readonly List<DBTown> StateList;
    public StateArgs(List<DBTown> stateList)
    {
      StateList = stateList;
    }
  }
}
