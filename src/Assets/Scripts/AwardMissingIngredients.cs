/*
 * Gives the player one unit of each listed ingredient they hold none of (count zero or below),
 * reading and updating counts through the PlayerDataManager singleton; ingredients already held
 * are left unchanged.
 */
using System.Collections.Generic;
using UnityEngine;
using Gallanix.LabSystem;
using TelneRen.Utils;

public class AwardMissingIngredients : MonoBehaviour
{
    public List<IngredientData> ingredientsToCheck;

    public void CheckAndAward()
    {
        foreach (IngredientData ingredient in ingredientsToCheck)
        {
            int currentAmount = MonoSingleton<PlayerDataManager>.Instance.GetIngredientCount(ingredient);
            if(currentAmount <= 0) // If zero or negative
            {
                MonoSingleton<PlayerDataManager>.Instance.AddIngredient(ingredient, 1);
            }
        }
    }
}
