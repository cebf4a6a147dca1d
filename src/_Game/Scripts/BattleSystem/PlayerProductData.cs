/*
 * Player-side product asset: extends ProductData with a category naming the kind of action, which
 * RecipeData reads to choose its price key.
 */
namespace Gallanix.BattleSystem
{
    public class PlayerProductData : ProductData
    {
        public enum Category
        {
            ENABLE,
            PARALYZE,
            CRY,
            PHYSICAL_ATTACK,
            VERBAL_ATTACK,
            HIDE,
            RUN,
            ASSERTIVE,
            ASK_FOR_HELP,
            PLUNGER,
            PLATFORMING,
            DOUBT,
            EMPATHY
        }

        public Category category;
    }
}
