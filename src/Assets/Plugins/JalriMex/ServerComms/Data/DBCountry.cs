/*
 * Holds one country row and its states; defaultName becomes Name, and the state list is kept by
 * reference, so later changes to it show through States.
 */
using System;
using System.Collections.Generic;

namespace Gallanix.ServerComms
{
  public class DBCountry
  {
    /// <summary>
    /// Structure for country in DB
    /// </summary>
    public DBCountry(int countryId, string defaultName, bool status, DateTime registrationTime, List<DBState> stateList)
    {
      CountryId = countryId;
      Name = defaultName;
      Status = status;
      RegistrationTime = registrationTime;
      States = stateList;
    }

    public int CountryId { get; private set; }
    public string Name { get; private set; }
    /// <summary>
    /// No constructor parameter or assignment sets LocalizationKey, so it stays null.
    /// </summary>
    public string LocalizationKey { get; private set; }
    public bool Status { get; private set; }
    public DateTime RegistrationTime { get; private set; }
    public List<DBState> States { get; private set; }
  }
}
