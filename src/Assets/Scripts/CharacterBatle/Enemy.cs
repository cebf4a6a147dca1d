/*
 * Chooses the enemy's move each turn. The pool holds the monster's own products and, for a
 * non-GOOD monster above level 1, the products of lower-level monsters of the same type, minus any
 * excluded levels. Pool entries occupy one flat index space laid out in blocks by ascending level,
 * and a UniqueRandomSequence sized to the pool total draws from it. GetRandomProduct and
 * RemoveProductFromRandomList both convert between a flat index and a per-level list using the
 * per-level totals. GetNextProduct prefers a forced special emoji, then a forced category, then
 * the first-turn pick, then a random draw that may be upgraded.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using TelneRen.Utils;

namespace Gallanix.BattleSystem
{
	public class Enemy : Character
	{
		public MonsterData			monsterData;
		public bool					firstTurn = true;

		public bool					gallanixStarts = false;

		public AudioClip			attackSFX;
		public AudioClip			earnPointSFX;

		/// <summary>
		/// Three fixed products, loaded in Awake, that ForceNextMove can select regardless of the
		/// pool.
		/// </summary>
		Dictionary<SpecialEmoji, EnemyProductData> specialEmojiDict;

		Dictionary<int, List<EnemyProductData>> emojiByLevelDict;
		List<EnemyProductData> emojiList;
		/// <summary>
		/// Records the level at which each product is first met while enumerating emojiByLevelDict;
		/// used to scale down upgraded picks from lower levels.
		/// </summary>
		Dictionary<EnemyProductData, int> emojiLevelDict; 
		/// <summary>
		/// Products grouped by category for upgrades. A product found in several level lists is
		/// added once per list, which raises its chance of being picked.
		/// </summary>
		Dictionary<EnemyProductData.Category, List<EnemyProductData>> emojiCatDict;

		/// <summary>
		/// Product count per included level, which is also the size of each level's block in the
		/// flat index space.
		/// </summary>
		Dictionary<int, int> emojiTotalsDict;
		int 	totalAvailableEmoji;

		SpecialEmoji 		forcedNextMove;
		DecisionTreeManager.TreeNode.EnemyMoveCategory forcedNextCategory;
		bool				forceNextCategory = false;
		int					upgradeNextMove;

		UniqueRandomSequence emojiSelectionSequence;

		DecisionTreeManager.TreeNode decisionTreeNode;

		protected void Awake()
		{
			// This Awake hides the base method, so the base setup of avatar colour and starting
			// height must be called explicitly.
			base.Awake();
			
			emojiByLevelDict 	= new Dictionary<int, List<EnemyProductData>>();
			emojiList 		 	= new List<EnemyProductData>();
			emojiTotalsDict 	= new Dictionary<int, int>();
			emojiLevelDict		= new Dictionary<EnemyProductData, int>();
			emojiCatDict		= new Dictionary<EnemyProductData.Category, List<EnemyProductData>>();

			specialEmojiDict = new Dictionary<SpecialEmoji, EnemyProductData>();
			specialEmojiDict.Add( SpecialEmoji.OH_WELL, Resources.Load<EnemyProductData>( "Products/MonsterProducts/PR_G_01[YaQue]" ) );
			specialEmojiDict.Add( SpecialEmoji.RUN, Resources.Load<EnemyProductData>( "Products/MonsterProducts/PR_G_02[Huir]" ) );
			specialEmojiDict.Add( SpecialEmoji.ASTONISHMENT, Resources.Load<EnemyProductData>( "Products/MonsterProducts/PR_G_03[Asombro]" ) );
		}

		public override void ResetValues()
		{
			base.ResetValues();

			firstTurn = true;
			emojiByLevelDict.Clear();
			emojiList.Clear();
			emojiTotalsDict.Clear();
			emojiLevelDict.Clear();
			emojiCatDict.Clear();
		}

		public void SetMonsterData( MonsterData monsterDataToSet )
		{
			monsterData = monsterDataToSet;
			avatar.sprite = monsterDataToSet.sprite;
			energyToWin = monsterDataToSet.energy;
			gallanixStarts = monsterDataToSet.gallanixStarts;
			currentEnergy = 0;

			totalAvailableEmoji = 0;
			// Dictionary.Add throws if this level is already present, so ResetValues must clear
			// the pools before another monster is set.
			emojiByLevelDict.Add( monsterDataToSet.level, monsterDataToSet.availableProducts );
			emojiList.AddRange( monsterDataToSet.availableProducts );
			totalAvailableEmoji += monsterDataToSet.availableProducts.Count;
			emojiTotalsDict[monsterDataToSet.level] = emojiByLevelDict[monsterDataToSet.level].Count;

			// Level-1 and GOOD monsters use only their own products.
			if ( monsterDataToSet.level > 1 && monsterDataToSet.type != MonsterData.MonsterType.GOOD )
			{
				List<MonsterData> monsters = MonsterManager.Instance.GetMonstersOfType( monsterDataToSet.type );

				for ( int i = 0; i < monsters.Count; i++ )
				{
					if ( monsterDataToSet.levelsToExcludeProducts.Contains( monsters[i].level ) )
					{
						continue;
					}

					// Only strictly lower levels are merged; monsters at this level or above,
					// including this monster, are ignored.
					if ( monsters[i].level < monsterDataToSet.level )
					{
						if ( !emojiByLevelDict.ContainsKey( monsters[i].level ) )
						{
							emojiByLevelDict.Add( monsters[i].level, new List<EnemyProductData>() );
						}

						emojiByLevelDict[monsters[i].level].AddRange( monsters[i].availableProducts );
						emojiList.AddRange( monsters[i].availableProducts );
						emojiTotalsDict[monsters[i].level] = emojiByLevelDict[monsters[i].level].Count;
						totalAvailableEmoji += monsters[i].availableProducts.Count;
					}
				}
			}

			foreach ( KeyValuePair<int, List<EnemyProductData>> keyVal in emojiByLevelDict )
			{
				foreach ( EnemyProductData epd in keyVal.Value )
				{
					if ( !emojiLevelDict.ContainsKey( epd ))
					{
						emojiLevelDict.Add( epd, keyVal.Key );
					}

					if ( !emojiCatDict.ContainsKey( epd.category ) )
					{
						emojiCatDict.Add( epd.category, new List<EnemyProductData>() );
					}

					emojiCatDict[epd.category].Add( epd );
				}
			}

            if ( monsterDataToSet.gallanixStarts )
            {
                decisionTreeNode = DecisionTreeManager.Instance.DecisionTreeRoot;
            }

			// Sized to every pooled product, duplicates included, so each drawn value is a flat
			// index into the level blocks.
			emojiSelectionSequence = new UniqueRandomSequence( totalAvailableEmoji );
		}

		private MonsterData GetRandomMonster()
		{
			return MonsterManager.Instance.GetRandomMonster();
		}

		public virtual ProductData GetNextProduct()
		{
			ProductData selected;

			// A forced special emoji is used once and outranks everything else, including a forced
			// category.
			if ( forcedNextMove != SpecialEmoji.NONE )
			{
				selected = specialEmojiDict[forcedNextMove];
				forcedNextMove = SpecialEmoji.NONE;
			}
			else if (forceNextCategory)
			{
				// Each tree reply category maps to a dedicated product of the monster; any other
				// value falls back to the phrase product.
				switch ( forcedNextCategory )
				{
					case DecisionTreeManager.TreeNode.EnemyMoveCategory.FRA:
						selected = monsterData.PhraseProductData;
						break;
					case DecisionTreeManager.TreeNode.EnemyMoveCategory.AGRA:
						selected = monsterData.GratitudeProuctData;
						break;
					case DecisionTreeManager.TreeNode.EnemyMoveCategory.AGRE:
						selected = monsterData.AggressionProuctData;
						break;
					case DecisionTreeManager.TreeNode.EnemyMoveCategory.CEL:
						selected = monsterData.CelebrateProductData;
						break;
					case DecisionTreeManager.TreeNode.EnemyMoveCategory.DUD:
						selected = monsterData.DoubtProductData;
						break;
					case DecisionTreeManager.TreeNode.EnemyMoveCategory.ENO:
						selected = monsterData.AngryProductData;
						break;
					case DecisionTreeManager.TreeNode.EnemyMoveCategory.TRI:
						selected = monsterData.SadProductData;
						break;
					case DecisionTreeManager.TreeNode.EnemyMoveCategory.GF:
						selected = monsterData.FinalHitProductData;
						break;
					case DecisionTreeManager.TreeNode.EnemyMoveCategory.MEH:
						selected = monsterData.MehProductData;
						break;
					default:
						selected = monsterData.PhraseProductData;
						break;
				}
				forceNextCategory = false;
			}
			else
			{
				if ( firstTurn )
				{
                    firstTurn = false;
                    
                    if ( monsterData.type == MonsterData.MonsterType.GOOD )
                    {
						selected = GetFirstsProduct();
                    }
                    else
                    {
						selected = GetLowestPowerProduct();
                    }

                    // Removes the opening product's index from the random selection sequence.
                    RemoveProductFromRandomList( selected );
				}
				else
				{
					// upgradeNextMove is cleared only inside GetRandomProduct when an upgrade is
					// applied, so it carries through forced moves and the first turn.
					selected = GetRandomProduct( upgradeNextMove );
				}
			}

			Debug.Log("Selection: " + selected.ID);

			return selected;
		}
		
        public void ForceNextMove( SpecialEmoji specialEmoji )
        {
            forcedNextMove = specialEmoji;
        }

        public void ForceNextMoveCategory( DecisionTreeManager.TreeNode.EnemyMoveCategory moveCategory )
        {
            forcedNextCategory = moveCategory;
            forceNextCategory = true;
        }

        public void UpgradeNextMove( int upgradeLevels )
        {
            upgradeNextMove = upgradeLevels; 
        }

        public void RemoveProductFromRandomList( ProductData productData )
        {
            if ( productData is EnemyProductData && emojiList.Contains( productData as EnemyProductData ) )
            {
                // Converts the product's position in the monster's own level list into a flat
                // index by adding the totals of all lower levels; only that own-level list is
                // searched.
                int index = emojiByLevelDict[monsterData.level].IndexOf( productData as EnemyProductData );
                foreach ( KeyValuePair<int, int> total in emojiTotalsDict )
                {
                    if ( total.Key < monsterData.level )
                    {
                        index += total.Value;
                    }
                }
				emojiSelectionSequence.RemoveElement( index );          
            }
        }

        protected ProductData GetRandomProduct( int upgrade = 0 )
        {		
			int index = emojiSelectionSequence.NextValue;
			int level = 1;
			
			Debug.Log( "Selected Index: " + index );
			// Walks up the levels, subtracting each included level's total until the index falls
			// inside one, and the monster's own level is the last block. Example: a level-3
			// monster with totals 4, 3 and 5 for levels 1 to 3 and index 8 gives 8-4=4, then
			// 4-3=1, so the pick is entry 1 of level 3.
			while( level < monsterData.level  )
			{
				if ( monsterData.levelsToExcludeProducts.Contains( level ) || !emojiTotalsDict.ContainsKey( level ) )
				{
					level++;
					continue;
				}

				if ( index < emojiTotalsDict[level] )
				{
					break;
				}
				index -= emojiTotalsDict[level];
				level++;
			}
			
			EnemyProductData product = emojiByLevelDict[level][index];
			if ( upgrade > 0 )
			{
				// Raises the category by the upgrade amount, clamped to values 0 to 4, then steps
				// down past categories with no pooled products. Category 1 upgraded by 2 tries 3,
				// then 2; if neither has products, the highest-value product of category 1 is
				// used.
				EnemyProductData.Category newCat = (EnemyProductData.Category)Mathf.Clamp( (int)product.category + upgrade, 0, 4 );        
				while ( newCat > product.category && (!emojiCatDict.ContainsKey( newCat ) || emojiCatDict[newCat].Count <= 0) )
				{
					newCat--;
				}

				if ( newCat > product.category )
				{
					product = emojiCatDict[newCat][Random.Range( 0, emojiCatDict[newCat].Count )];
				}
				else
				{
					product = GetHighestPowerProduct( product.category );
				}

				level = emojiLevelDict[product];
				upgradeNextMove = 0;
			}

			// A product from a lower level gets a one-turn multiplier of 1 minus 0.2 per level of
			// difference, so a level-1 product used by a level-3 monster is scaled by 0.6.
			if ( level < monsterData.level ) //will be nerfed
			{
				AddModifier( new Modifier( "LowerLvlEmoji", Modifier.ModifierType.Multiply, 1f - 0.2f*( monsterData.level - level ), 1, string.Empty ) );
			}
			
			return product;
        }

		/// <summary>
		/// Scans only the monster's own products and keeps the first of equal values; the list must
		/// not be empty.
		/// </summary>
		protected EnemyProductData GetLowestPowerProduct()
		{	
			var availableProducts = monsterData.availableProducts;
			EnemyProductData selected = availableProducts[0];

			for ( int i = 1; i < availableProducts.Count; i++ )
			{
				if ( availableProducts[i].GetValue() < selected.GetValue() )
				{
					selected = availableProducts[i];
				}
			}

			return selected;
		}

		protected EnemyProductData GetFirstsProduct()
		{
			return monsterData.availableProducts[0];
		}


		/// <summary>
		/// Returns null when the category has no pooled products; otherwise returns the first
		/// product with the highest value.
		/// </summary>
		protected EnemyProductData GetHighestPowerProduct( EnemyProductData.Category category )
		{
			if ( !emojiCatDict.ContainsKey( category ) )
			{
				return null;
			}
			
			var availableProducts = emojiCatDict[category];
			EnemyProductData selected = availableProducts[0];

			for ( int i = 1; i < availableProducts.Count; i++ )
			{
				if ( availableProducts[i].GetValue() > selected.GetValue() )
				{
					selected = availableProducts[i];
				}
			}
			
			return selected;
		}

	}
}
