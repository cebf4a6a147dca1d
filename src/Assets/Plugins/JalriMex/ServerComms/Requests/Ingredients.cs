/*
 * Delivers DBIngredient rows to event handlers; readonly stops reassignment, but the list itself
 * can still change.
 */
using System;
using System.Collections.Generic;

namespace Gallanix.ServerComms
{
  public class IngredientsArgs : EventArgs
  {
    public readonly List<DBIngredient> IngredientList;
    public IngredientsArgs(List<DBIngredient> ingredientList)
    {
      IngredientList = ingredientList;
    }
  }
}
