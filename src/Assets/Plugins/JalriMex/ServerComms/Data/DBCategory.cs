/*
 * Holds one category row as properties set once by the constructor and read-only to other classes;
 * the defaultName argument becomes Name.
 */
using System;

namespace Gallanix.ServerComms
{
  public class DBCategory
  {

    /// <summary>
    /// Structure for categories in DB
    /// </summary>
    public DBCategory(int categoryId, string defaultName, bool status, DateTime registrationTime)
    {
      CategoryId = categoryId;
      Name = defaultName;
      Status = status;
      RegistrationTime = registrationTime;
    }

    public int CategoryId { get; private set; }
    public string Name { get; private set; }
    public bool Status { get; private set; }
    /// <summary>
    /// Stored exactly as passed; no time zone conversion happens here.
    /// </summary>
    public DateTime RegistrationTime { get; private set; }
  }
}
