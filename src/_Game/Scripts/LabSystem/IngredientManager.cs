/*
 * Loads every IngredientData asset under Resources/Ingredients once, when the singleton registers,
 * and keeps it for the session. The ID dictionary holds all loaded ingredients, deactivated ones
 * included. The list holds only the active ones, in load order. The level queries filter that list
 * by each ingredient's per-level availability flags.
 */
using TelneRen.Utils;
using System.Collections.Generic;
using UnityEngine;

namespace Gallanix.LabSystem
{
    public class IngredientManager : MonoSingleton<IngredientManager>
    {
        private List<IngredientData> ingredientList;
        private Dictionary<string, IngredientData> ingredientDict;

        public override void Init()
        {
            base.Init();

            LoadAllIngredients();

            // Without this the manager would be destroyed on the next scene load, and the next
            // Instance access would reload every asset.
            DontDestroyOnLoad(gameObject);
        }

        private void LoadAllIngredients()
        {
            ingredientList = new List<IngredientData>();
            ingredientDict = new Dictionary<string, IngredientData>();

            foreach (IngredientData ingredientData in Resources.LoadAll<IngredientData>("Ingredients"))
            {
                // The first asset with a given ID wins. Later ones are logged and skipped, so they
                // reach neither the dictionary nor the list.
                if (ingredientDict.ContainsKey(ingredientData.ID))
                {
                    Debug.LogWarning("Ingredient dictionary already contains: " + ingredientData.ID);
                    continue;
                }

                ingredientDict.Add(ingredientData.ID, ingredientData);
                // Deactivated ingredients can still be found by ID, with includeDeactivated set,
                // but never appear in the list queries.
                if (!ingredientData.deactivated)
                {
                    ingredientList.Add(ingredientData);
                }
            }
        }

        /// <summary>
        /// Every active ingredient, in shelf order
        /// </summary>
        public List<IngredientData> GetIngredientList()
        {
            return ingredientList;
        }

        /// <summary>
        /// Active ingredients available in a level (1 to 5; the tutorial counts as level 1)
        /// </summary>
        public List<IngredientData> GetIngredientListForLevel(int level)
        {
            // Out-of-range levels snap to the nearest end, so level 0 reads flag 0 and level 7
            // reads flag 4.
            int levelIndex = Mathf.Clamp(level, 1, 5) - 1;

            List<IngredientData> ingredients = new List<IngredientData>();
            for (int i = 0; i < ingredientList.Count; i++)
            {
                bool[] levelAvailability = ingredientList[i].levelAvailability;
                // A missing flags array, or one too short for this level, counts as unavailable
                // instead of throwing.
                if (levelAvailability != null && levelIndex < levelAvailability.Length && levelAvailability[levelIndex])
                {
                    ingredients.Add(ingredientList[i]);
                }
            }

            return ingredients;
        }

        public IngredientData GetRandomIngredientForLevel(int level)
        {
            List<IngredientData> ingredients = GetIngredientListForLevel(level);
            if (ingredients.Count == 0)
            {
                // When no ingredient is flagged for this level, the pick is made from all active
                // ingredients instead.
                ingredients = ingredientList;
            }

            return ingredients[Random.Range(0, ingredients.Count)];
        }

        public IngredientData GetIngredientFromID(string ingredientId, bool includeDeactivated)
        {
            IngredientData ingredientData;
            // Unknown IDs return null. Deactivated ingredients also return null unless
            // includeDeactivated is true.
            if (ingredientDict.TryGetValue(ingredientId, out ingredientData) && (includeDeactivated || !ingredientData.deactivated))
            {
                return ingredientData;
            }
            return null;
        }
    }
}
