/*
 * Base ScriptableObject for a battle product, holding an ID, sprite, value, per-level infinite
 * flags and a disabled flag; GetName looks up the localized name under "Products/" plus the ID.
 */
using UnityEngine;

namespace Gallanix.BattleSystem
{
    public class ProductData : ScriptableObject
    {
        public string ID;
        [SerializeField]
        protected int value;
        public Sprite sprite;
        public bool[] infiniteInLevel;
        public bool disabled;
        public string GetName()
        {
            return I2.Loc.ScriptLocalization.Get("Products/" + ID);
        }
        public int GetValue()
        {
            return value;
        }

        public Sprite GetSprite()
        {
            return sprite;
        }
    }
}
