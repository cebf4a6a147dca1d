/*
 * Ingredient asset for the lab, holding an ID, sprite, category, a deactivated flag and three
 * per-level availability flags. Equality and hashing use only the ID, so two assets with the same
 * ID count as one ingredient in collections; a null ID makes GetHashCode throw.
 */
using UnityEngine;

namespace Gallanix.LabSystem
{
    public class IngredientData : ScriptableObject
    {
        public enum Category
        {
            Agression,
            Good,
            Assertive,
            Help
        }
        public string ID;
        public Sprite sprite;
        public Category category;
        public bool deactivated;
        public bool[] levelAvailability = new bool[] { false, false, false };

        public override bool Equals(object other)
        {
            IngredientData otherIngredient = other as IngredientData;
            if (otherIngredient == null)
            {
                return false;
            }

            return ID == otherIngredient.ID;
        }

        public override int GetHashCode()
        {
            return ID.GetHashCode();
        }
    }
}
