/*
 * Shows one recipe line by copying the sprites of the two ingredients and of the resulting product
 * into three Images.
 */
using UnityEngine;
using UnityEngine.UI;
using Gallanix.LabSystem;
using Gallanix.BattleSystem;

public class RecipeCombination : MonoBehaviour {

    public Image ingredient1Image;
    public Image ingredient2Image;
    public Image productImage;

    public void SetCombinationData( RecipeData.IngredientCombination combination, ProductData product )
    {
        ingredient1Image.sprite = combination.ingredient1.sprite;
        ingredient2Image.sprite = combination.ingredient2.sprite;
        productImage.sprite = product.sprite;
    }

}
