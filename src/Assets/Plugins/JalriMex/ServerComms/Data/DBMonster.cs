/*
 * Holds one monster row with its DBMonsterType object and its level as both an id and a name;
 * every value is set once by the constructor.
 */
using System;

namespace Gallanix.ServerComms
{
  public class DBMonster
  {
    /// <summary>
    /// Structure for monsters in DB
    /// </summary>
    public DBMonster(int monsterId, DBMonsterType type, int levelId, string levelName, string name, int energyTotal, bool status, DateTime registrationTime)
    {
      MonsterId = monsterId;
      Type = type;
      LevelId = levelId;
      LevelName = levelName;
      Name = name;
      EnergyTotal = energyTotal;
      Status = status;
      RegistrationTime = registrationTime;
    }

    public int MonsterId { get; private set; }
    /// <summary>
    /// Keeps the reference passed in, which may be shared with other monsters or be null; nothing
    /// here checks it.
    /// </summary>
    public DBMonsterType Type { get; private set; }
    public int LevelId { get; private set; }
    public string LevelName { get; private set; }
    public string Name { get; private set; }
    public int EnergyTotal { get; private set; }
    public bool Status { get; private set; }
    public DateTime RegistrationTime { get; private set; }
  }
}
