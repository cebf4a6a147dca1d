/*
 * Lazily builds a map from numeric token id to sprite the first time SpriteDict is read, then
 * returns the same map on every later read. Product sprites come from ProductManager, ingredient
 * sprites from IngredientManager, and monster product sprites from ProductData assets under
 * Resources/Products/MonsterProducts. Each list id becomes a string asset ID with its own prefix
 * and padding.
 */
using System.Collections.Generic;
using TelneRen.Utils;
using Gallanix.BattleSystem;
using Gallanix.LabSystem;
using UnityEngine;

public class TokenEmojiManager : MonoSingleton<TokenEmojiManager>
{
    private Dictionary<int, Sprite> _spriteDict;

    /// <summary>
    /// Token ids that act as dictionary keys; each one is turned into an asset ID string.
    /// </summary>
    public static List<int> ingredientList = new List<int>() { 5, 6, 49, 19, 25, 26, 21, 24, 28, 31, 35 };

    public static List<int> productList = new List<int>() { 1, 2, 47, 48, 4 };

    public static List<int> enemyProductList = new List<int>() { 114, 113, 87, 85, 84, 109, 93, 103, 116, 118, 121, 122, 123, 94, 98, 107 }; 

    public Dictionary<int, Sprite> SpriteDict
    {
        get
        {
            if (_spriteDict == null)
            {
                _spriteDict = new Dictionary<int, Sprite>();

                Sprite itemSprite;

                for (int i = 0; i < productList.Count; i++)
                {
                    // ToString("00") pads to two digits: 1 gives "PR_01" and 47 gives "PR_47".
                    itemSprite = MonoSingleton<ProductManager>.Instance.GetProductFromId("PR_" + productList[i].ToString("00")).sprite;
                    // Dictionary.Add throws on a duplicate key, so an id must not appear in more
                    // than one list.
                    _spriteDict.Add(productList[i], itemSprite);
                }

                IngredientData ingredient;

                for (int i = 0; i < ingredientList.Count; i++)
                {
                    Debug.Log("IN_" + ingredientList[i].ToString("00"));
                    ingredient = MonoSingleton<IngredientManager>.Instance.GetIngredientFromID("IN_" + ingredientList[i].ToString("00"), true);
                    // A missing ingredient is logged and skipped, so that id gets no entry in the
                    // map.
                    if (ingredient == null) {
                        Debug.Log("Ingredient not found: IN_" + ingredientList[i].ToString("00"));
                        continue;
                    }
                    itemSprite = ingredient.sprite;

                    _spriteDict.Add(ingredientList[i], itemSprite);
                }

                ProductData[] enemyProducts = Resources.LoadAll<ProductData>("Products/MonsterProducts");

                Dictionary<string, ProductData> enemyProductsDict = new Dictionary<string, ProductData>();
                // Load by ID
                foreach (ProductData product in enemyProducts)
                {
                    // When several assets share an ID, the first one loaded is kept and the rest
                    // are ignored.
                    if (!enemyProductsDict.ContainsKey(product.ID))
                    {
                        enemyProductsDict.Add(product.ID, product);
                    }
                }
                for (int i = 0; i < enemyProductList.Count; i++)
                {

                    // No padding here: 87 gives "PR_E_87". The indexer throws KeyNotFoundException
                    // if no loaded asset has that ID.
                    itemSprite = enemyProductsDict["PR_E_" + enemyProductList[i].ToString()].sprite;
                    _spriteDict.Add(enemyProductList[i], itemSprite);
                }

            }

            return _spriteDict;
        }
    }
}
