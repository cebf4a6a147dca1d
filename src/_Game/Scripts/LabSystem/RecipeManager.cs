/*
 * Loads every RecipeData under Resources/Recipes once, on singleton registration, and keeps them
 * across scenes. Pair lookups scan each recipe's combination list in load order and return the
 * first match. When two recipes share a pair, the product of the earlier-loaded recipe is
 * returned.
 */
using Gallanix.BattleSystem;
using TelneRen.Utils;
using System.Collections.Generic;
using UnityEngine;

namespace Gallanix.LabSystem
{
    public class RecipeManager : MonoSingleton<RecipeManager>
    {
        private List<RecipeData> recipeList;

        public List<RecipeData> RecipeList
        {
            get { return recipeList; }
        }

        public override void Init()
        {
            base.Init();

            recipeList = new List<RecipeData>(Resources.LoadAll<RecipeData>("Recipes"));

            DontDestroyOnLoad(gameObject);
        }

        public bool ContainsCombination(IngredientData ingredient1, IngredientData ingredient2)
        {
            // Runs the same full scan as GetCombnationProduct, so its cost grows with the total
            // number of combinations across all recipes.
            return GetCombnationProduct(ingredient1, ingredient2) != null;
        }

        /// <summary>
        /// The product of the recipe holding exactly this pair, in either order; null if none does
        /// </summary>
        public ProductData GetCombnationProduct(IngredientData ingredient1, IngredientData ingredient2)
        {
            foreach (RecipeData recipeData in recipeList)
            {
                foreach (RecipeData.IngredientCombination combination in recipeData.combinationList)
                {
                    // Both arguments are compared with == against each stored slot, and both
                    // orders are checked, so (a, b) and (b, a) return the same product.
                    if ((combination.ingredient1 == ingredient1 && combination.ingredient2 == ingredient2) ||
                        (combination.ingredient1 == ingredient2 && combination.ingredient2 == ingredient1))
                    {
                        return recipeData.product;
                    }
                }
            }
            return null;
        }
    }
}
