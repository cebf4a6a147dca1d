/*
 * Reads the Instance of five manager singletons in Start, beginning with LocalAccountManager and
 * then the monster, ingredient, product and recipe managers; the fetched references are not kept
 * or used further.
 */
using Gallanix.BattleSystem;
using Gallanix.LabSystem;
using TelneRen.Utils;
using UnityEngine;

public class LocalAccountManagerStarter : MonoBehaviour
{
    // Start is called before the first frame update
    private void Start()
    {
        LocalAccountManager localAccountManager = MonoSingleton<LocalAccountManager>.Instance;
        MonsterManager monsterManager = MonoSingleton<MonsterManager>.Instance;
        IngredientManager ingredientManager = MonoSingleton<IngredientManager>.Instance;
        ProductManager productManager = MonoSingleton<ProductManager>.Instance;
        RecipeManager recipeManager = MonoSingleton<RecipeManager>.Instance;
    }
}
