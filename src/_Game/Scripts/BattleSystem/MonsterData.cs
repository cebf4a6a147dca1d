/*
 * Defines a monster as a ScriptableObject asset. Each asset holds the monster's type, level,
 * energy and rewards, plus its sprites, its Spine animation names, the enemy products it may use,
 * and fixed products for specific enemy actions. MonsterManager loads these assets from Resources
 * and indexes them by ID, so each ID must be unique across the assets. GetName builds its
 * localization key from the base ID rather than the full ID.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Gallanix.BattleSystem
{
    public class MonsterData : ScriptableObject
    {
        public enum MonsterType
        {
            PHYSICAL,
            SEXUAL,
            PSYCHOLOGICAL,
            GOOD,
            WITNESS,
            GALLANIX_STARTS
        };

        public string ID;
        public MonsterType type;
        /// <summary>
        /// The Range attribute only constrains editing in the inspector; values assigned from code
        /// are not clamped to 1–5.
        /// </summary>
        [Range(1, 5)]
        public int level;
        public int energy;
        public float currencyAward;
        public string economyKey;
        /// <summary>
        /// Exposes half of the serialized value using integer division, so a stored 7 yields 3 and
        /// a stored 1 yields 0.
        /// </summary>
        public int IngredientsAward { get { return ingredientsAward / 2; } }
        [SerializeField]
        private int ingredientsAward;

        public Sprite sprite;
        public Sprite comic;

        public Sprite bestiaryIcon;

        public int bestiaryPage;

        public string uiSpinePlayerName;
        public string uiSpineFriendName;

        public string friendAttackAnimationName;
        public string friendCelebrateAnimationName;
        public string friendDoubtAnimationName;
        public string friendFallAnimationName;
        public string friendHitAnimationName;
        public string friendIdleAnimationName;

        public List<EnemyProductData> availableProducts;

        public List<int> levelsToExcludeProducts;

        public bool gallanixStarts;

        public MonsterData relatedMonsterData;

        // Enemy actions
        public EnemyProductData PhraseProductData;
        public EnemyProductData GratitudeProuctData;
        public EnemyProductData AggressionProuctData;
        public EnemyProductData CelebrateProductData;
        public EnemyProductData DoubtProductData;
        public EnemyProductData AngryProductData;
        public EnemyProductData SadProductData;
        public EnemyProductData MehProductData;
        public EnemyProductData FinalHitProductData;

        public bool disabled;

        public string GetBaseId()
        {
            string id = ID;
            // Any ID containing "_CHS" is cut to its first four characters, so "M012_CHS" becomes
            // "M012"; a null ID throws here.
            if (ID.Contains("_CHS"))
            {
                id = ID.Substring(0, 4);
            }
            
            return id;
        }

        public string GetName()
        {
            // Because the key uses the base ID, every variant sharing that base shares one
            // localized name under the "Monsters/" prefix.
            return I2.Loc.ScriptLocalization.Get("Monsters/" + GetBaseId());
        }
    }

}
