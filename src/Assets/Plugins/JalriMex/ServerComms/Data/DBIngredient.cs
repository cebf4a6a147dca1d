/*
 * Holds one ingredient row as properties set once by the constructor; defaultName becomes Name and
 * Image keeps the string passed in unchanged.
 */
using System;

namespace Gallanix.ServerComms
{
  public class DBIngredient
  {

    /// <summary>
    /// Structure for Ingredients in DB
    /// </summary>
    public DBIngredient(int ingredientId, string defaultName, string image, bool status, DateTime registrationTime)
    {
      IngredientId = ingredientId;
      Name = defaultName;
      Image = image;
      Status = status;
      RegistrationTime = registrationTime;
    }

    public int IngredientId { get; private set; }
    public string Name { get; private set; }
    public string Image { get; private set; }
    public bool Status { get; private set; }
    public DateTime RegistrationTime { get; private set; }
  }
}
