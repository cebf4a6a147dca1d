/*
 * Enemy-side product asset: extends ProductData with a category naming the enemy's action or
 * reaction, plus a flag for whether it is a phrase.
 */
namespace Gallanix.BattleSystem
{
    public class EnemyProductData : ProductData
    {
        public enum Category
        {
            VERY_LIGHT,
            LIGHT,
            MEDIUM,
            STRONG,
            VERY_STRONG,
            OH_WELL,
            ASTONISHMENT,
            RUN,
            CS_THANKS,
            CS_SAD,
            CS_PHRASE,
            CS_DOUBT,
            CS_FINALHIT,
            CS_ANGRY,
            CS_MEH,
            CS_CELEBRATE
        }

        public Category category;
        public bool phrase;
    }
}
