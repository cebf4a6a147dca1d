/*
 * Holds one postal code row with its suburb, municipality, city and state; the state is kept as
 * both an id and a name.
 */
namespace Gallanix.ServerComms
{
  public class DBPostalCode
  {

    /// <summary>
    /// Structure for postal codes in DB
    /// </summary>
    public DBPostalCode(int postalCodeId, int code, string suburbName, string municipalityName, int stateId,string stateName, string cityName)
    {
      PostalCodeId = postalCodeId;
      Code = code;
      SuburbName = suburbName;
      MunicipalityName = municipalityName;
      StateId = stateId;
      StateName = stateName;
      CityName = cityName;
    }

    public int PostalCodeId { get; private set; }
    /// <summary>
    /// Stored as an int, so leading zeros of a code cannot be kept; 01234 becomes 1234.
    /// </summary>
    public int Code { get; private set; }
    public string SuburbName { get; private set; }
    public string MunicipalityName { get; private set; }
    public int StateId { get; private set; }
    public string StateName { get; private set; }
    public string CityName { get; private set; }
  }
}
