/*
 * Recipe asset pairing a product with the ingredient pairs that make it. IngredientCombination
 * ignores order: Equals treats (A, B) and (B, A) as equal, and GetHashCode XORs the two IDs so
 * both orders hash alike. Price is read lazily from Economy according to the product's
 * PlayerProductData category, then cached.
 */
using UnityEngine;
using System.Collections.Generic;
using Gallanix.BattleSystem;

namespace Gallanix.LabSystem
{
    public class RecipeData : ScriptableObject
    {
        [System.Serializable]
        public class IngredientCombination
        {
            public IngredientData ingredient1;
            public IngredientData ingredient2;


            public IngredientCombination()
            {
                this.ingredient1 = null;
                this.ingredient2 = null;
            }

            public IngredientCombination(IngredientData ingDat1, IngredientData ingDat2)
            {
                this.ingredient1 = ingDat1;
                this.ingredient2 = ingDat2;
            }

            /// <summary>
            /// Uses the == operator of UnityEngine.Object, which compares instances rather than
            /// calling IngredientData's ID-based Equals.
            /// </summary>
            public bool ContainsIngredient(IngredientData ingredientData)
            {
                return ingredientData == ingredient1 || ingredientData == ingredient2;
            }

            public override bool Equals(object obj)
            {
                IngredientCombination ingredientComination = obj as IngredientCombination;
                if (ingredientComination == null)
                {
                    return false;
                }

                // Example: (A, B) equals (B, A), because each ingredient of the other pair is
                // found in this one.
                return ContainsIngredient(ingredientComination.ingredient1) && ContainsIngredient(ingredientComination.ingredient2);
            }

            public override int GetHashCode()
            {
                // A pair with one null slot hashes as the other ingredient's ID alone; a pair with
                // both slots null hashes to 0.
                if(ingredient1 != null && ingredient2 == null)
                {
                    return ingredient1.ID.GetHashCode();
                }
                if(ingredient2 != null && ingredient1 == null)
                {
                    return ingredient2.ID.GetHashCode();
                }
                if(ingredient1 == null && ingredient2 == null)
                {
                    return 0;
                }
                // XOR does not depend on order, which keeps the hashes of (A, B) and (B, A) equal
                // as Equals requires.
                return ingredient1.ID.GetHashCode() ^ ingredient2.ID.GetHashCode();
            }
        }

        /// <summary>
        /// -1 marks the price as not yet computed, so an Economy value of -1 would be read again on
        /// every access.
        /// </summary>
        private int _price = -1;

        public int Price 
        {
            get 
            {
                if (_price == -1)
                {
                    // product must be a PlayerProductData; an enemy product or a null product
                    // makes the as-cast null, and reading category then throws.
                    switch ((product as PlayerProductData).category)
                    {
                        case Gallanix.BattleSystem.PlayerProductData.Category.PHYSICAL_ATTACK:
                            _price = Economy.GetValueForKey("R_Fisico");
                            break;
                        case Gallanix.BattleSystem.PlayerProductData.Category.VERBAL_ATTACK:
                            _price = Economy.GetValueForKey("R_Verbal");
                            break;
                        case Gallanix.BattleSystem.PlayerProductData.Category.RUN:
                            _price = Economy.GetValueForKey("R_Huir");
                            break;
                        case Gallanix.BattleSystem.PlayerProductData.Category.ENABLE:
                            _price = Economy.GetValueForKey("R_Buenos");
                            break;
                        // ASSERTIVE and every unlisted category read "R_Fisico", the same key as
                        // PHYSICAL_ATTACK; a key missing from Economy gives 0.
                        case Gallanix.BattleSystem.PlayerProductData.Category.ASSERTIVE:
                            _price = Economy.GetValueForKey("R_Fisico");
                            break;
                        case Gallanix.BattleSystem.PlayerProductData.Category.ASK_FOR_HELP:
                            _price = Economy.GetValueForKey("R_Ayuda");
                            break;
                        default:
                            _price = Economy.GetValueForKey("R_Fisico");
                            break;
                    }
                }
                // After the first read the value is cached, so changing product later does not
                // change the returned price.
                return _price;
            }
        }

        public ProductData product;
        public string economyKey;


        [SerializeField]
        public List<IngredientCombination> combinationList;


    }
}
