/*
 * Passes a list of DBState rows to event handlers, storing the given list by reference.
 */
using System;
using System.Collections.Generic;

namespace Gallanix.ServerComms
{
  public class StateArgs : EventArgs
  {
    public readonly List<DBState> StateList;
    public StateArgs(List<DBState> stateList)
    {
      StateList = stateList;
    }
  }
}
