/*
 * Holds one school row made of eleven strings taken in constructor order, each stored unchanged as
 * a property read-only to other classes.
 */
namespace Gallanix.ServerComms
{
  public class DBSchoolType
  {

    /// <summary>
    /// Structure for school types in DB
    /// </summary>
    public DBSchoolType(
        string cct,
        string educationLevel,
        string stateName,
        string municipalityName,
        string townName,
        string shift,
        string schoolName,
        string controlType,
        string address,
        string exteriorNumber,
        string postalCode)
    {
      Cct = cct;
      EducationLevel = educationLevel;
      StateName = stateName;
      MunicipalityName = municipalityName;
      TownName = townName;
      Shift = shift;
      SchoolName = schoolName;
      ControlType = controlType;
      Address = address;
      ExteriorNumber = exteriorNumber;
      PostalCode = postalCode;
    }

    public string Cct { get; private set; }
    public string EducationLevel { get; private set; }
    public string StateName { get; private set; }
    public string MunicipalityName { get; private set; }
    public string TownName { get; private set; }
    public string Shift { get; private set; }
    public string SchoolName { get; private set; }
    public string ControlType { get; private set; }
    public string Address { get; private set; }
    public string ExteriorNumber { get; private set; }
    /// <summary>
    /// A string here, unlike the int Code of DBPostalCode, so leading zeros survive; comparing the
    /// two needs a conversion.
    /// </summary>
    public string PostalCode { get; private set; }
  }
}
