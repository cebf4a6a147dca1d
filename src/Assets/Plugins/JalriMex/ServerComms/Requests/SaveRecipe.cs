/*
 * Carries one recipe id to event handlers, readonly after construction.
 */
using System;

namespace Gallanix.ServerComms
{
  public class SaveRecipeArgs : EventArgs
  {

    public readonly int RecipeId;
    public SaveRecipeArgs(int recipeId)
    {
      RecipeId = recipeId;
    }
  }
}
