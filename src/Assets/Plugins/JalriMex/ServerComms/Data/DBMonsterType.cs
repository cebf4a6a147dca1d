/*
 * Holds one monster type row with id, name, status flag and registration time, each set once by
 * the constructor and read-only to other classes.
 */
using System;

namespace Gallanix.ServerComms
{
  public class DBMonsterType
  {

    /// <summary>
    /// Structure for monster types in DB
    /// </summary>
    public DBMonsterType(int monsterTypeId, string name, bool status, DateTime registrationTime)
    {
      MonsterTypeId = monsterTypeId;
      Name = name;
      Status = status;
      RegistrationTime = registrationTime;
    }

    public int MonsterTypeId { get; private set; }
    public string Name { get; private set; }
    public bool Status { get; private set; }
    public DateTime RegistrationTime { get; private set; }
  }
}
