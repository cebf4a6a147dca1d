/*
 * Holds one recipe row naming two ingredients and one product, each as an id plus a name rather
 * than as DBIngredient or DBProduct objects; every value is set once by the constructor.
 */
using System;

namespace Gallanix.ServerComms
{
  public class DBRecipe
  {

    /// <summary>
    /// Structure for recipes in DB
    /// </summary>
    public DBRecipe(int recipeId,
      int ingredient1Id,
      string ingredient1Name,
      int ingredient2Id,
      string ingredient2Name,
      int productId,
      string productName,
      bool status,
      DateTime registrationTime)
    {
      RecipeId = recipeId;
      Ingredient1Id = ingredient1Id;
      Ingredient1Name = ingredient1Name;
      Ingredient2Id = ingredient2Id;
      Ingredient2Name = ingredient2Name;
      ProductId = productId;
      ProductName = productName;
      Status = status;
      RegistrationTime = registrationTime;
    }

    public int RecipeId { get; private set; }
    /// <summary>
    /// The two ingredients keep the order they were given in; nothing here sorts them or stops both
    /// ids from being equal.
    /// </summary>
    public int Ingredient1Id { get; private set; }
    public string Ingredient1Name { get; private set; }
    public int Ingredient2Id { get; private set; }
    public string Ingredient2Name { get; private set; }
    public int ProductId { get; private set; }
    public string ProductName { get; private set; }
    public bool Status { get; private set; }
    public DateTime RegistrationTime { get; private set; }
  }
}
