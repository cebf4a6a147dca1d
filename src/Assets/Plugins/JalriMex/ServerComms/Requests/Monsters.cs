/*
 * Passes a list of DBMonster rows to event handlers, holding the given list by reference.
 */
using System;
using System.Collections.Generic;

namespace Gallanix.ServerComms
{
  public class MonstersArgs : EventArgs
  {
    public readonly List<DBMonster> MonsterList;
    public MonstersArgs(List<DBMonster> monsterList)
    {
      MonsterList = monsterList;
    }
  }
}
