/*
 * Passes a list of DBRecipe rows to event handlers, storing the given list by reference.
 */
using System;
using System.Collections.Generic;

namespace Gallanix.ServerComms
{
  public class RecipesArgs : EventArgs
  {
    public readonly List<DBRecipe> RecipeList;
    public RecipesArgs(List<DBRecipe> recipeList)
    {
      RecipeList = recipeList;
    }
  }
}
