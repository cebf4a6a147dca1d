/*
 * Holds one product row with its category's id and name copied in, not linked to a DBCategory
 * object; defaultName becomes Name.
 */
using System;

namespace Gallanix.ServerComms
{
  public class DBProduct
  {

    /// <summary>
    /// Structure for products in DB
    /// </summary>
    public DBProduct(int productId, int categoryId, string categoryName, string defaultName, string image, bool status, DateTime registrationTime)
    {
      ProductId = productId;
      CategoryId = categoryId;
      CategoryName = categoryName;
      Name = defaultName;
      Image = image;
      Status = status;
      RegistrationTime = registrationTime;
    }

    public int ProductId { get; private set; }
    /// <summary>
    /// Only an id; finding the matching DBCategory is left to the code that reads it.
    /// </summary>
    public int CategoryId { get; private set; }
    public string CategoryName { get; private set; }
    public string Name { get; private set; }
    public string Image { get; private set; }
    public bool Status { get; private set; }
    public DateTime RegistrationTime { get; private set; }
  }
}
