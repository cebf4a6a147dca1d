/*
 * Holds one state row, including the id of its country; defaultName becomes Name.
 */
using System;

namespace Gallanix.ServerComms
{
  public class DBState
  {

    /// <summary>
    /// Structure for states in DB
    /// </summary>
    public DBState(int stateId, string defaultName, bool status, DateTime registrationTime, int countryId)
    {
      StateId = stateId;
      Name = defaultName;
      Status = status;
      RegistrationTime = registrationTime;
      CountryId = countryId;
    }

    public int StateId { get; private set; }
    public string Name { get; private set; }
    public bool Status { get; private set; }
    public DateTime RegistrationTime { get; private set; }
    /// <summary>
    /// Only an id back to the country; DBCountry.States holds the objects the other way.
    /// </summary>
    public int CountryId { get; private set; }
  }
}
