/*
 * Ingredient and product counts sit in private dictionaries that change only through the Add and
 * Remove methods, and each change raises the matching callback with the whole dictionary. Coins
 * raise OnCurrencyUpdated through the CurrencyAmount setter. The other public collections raise no
 * callback here. ResetAll empties the progress and raises the coin, ingredient and product
 * callbacks, so listeners redraw at zero. AddCapturedMonster keeps CapturedMonsterSet and
 * CapturedMonsterBestiaryDict in step, with one key per captured monster in each.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using TelneRen.Extensions;
using TelneRen.Utils;
using Gallanix.BattleSystem;
using Gallanix.LabSystem;

/// <summary>
/// The player's progress in memory: profile, coins, inventories, recipes, captured monsters and their bestiary unlocks.
/// SaveStateManager fills it on login and reads it back to save.
/// </summary>
public class PlayerDataManager : MonoSingleton<PlayerDataManager>
{
    // Bestiary unlock string: chars 0-2 are the bought reveals, char 4 the empathy medal
    private const string NewBestiaryEntry = "00000";
    private const int EmpathyMedalIndex = 4;

    /// <summary>
    /// The ingredient and product callbacks are handed the stored dictionary itself, so a listener
    /// that edits it changes the player's counts.
    /// </summary>
    public Action<Dictionary<IngredientData, int>> OnIngredientsUpdated;
    public Action<Dictionary<ProductData, int>> OnProductsUpdated;
    public Action<ProductData> OnProductUpdated;
    public Action<int> OnCurrencyUpdated;

    public string userName;
    public int userId = -1;
    public int emojiId;
    public string levelPicturesEnabled;

    public HashSet<string> BoughtRecipesSet = new HashSet<string>();
    public HashSet<MonsterData> CapturedMonsterSet = new HashSet<MonsterData>();
    /// <summary>
    /// Keyed by the same MonsterData objects as CapturedMonsterSet; each entry starts as
    /// NewBestiaryEntry.
    /// </summary>
    public Dictionary<MonsterData, string> CapturedMonsterBestiaryDict = new Dictionary<MonsterData, string>();
    public Dictionary<int, HashSet<int>> ClosetItems = new Dictionary<int, HashSet<int>>();
    public List<string> DrawingList = new List<string>();

    private Dictionary<IngredientData, int> _ingredients = new Dictionary<IngredientData, int>();
    private Dictionary<ProductData, int> _products = new Dictionary<ProductData, int>();
    private int _currencyAmount;

    public Dictionary<IngredientData, int> Ingredients
    {
        get { return _ingredients; }
    }

    public Dictionary<ProductData, int> Products
    {
        get { return _products; }
    }

    public int CurrencyAmount
    {
        get { return _currencyAmount; }
        // Raises OnCurrencyUpdated on every assignment, even when the amount is unchanged.
        set
        {
            _currencyAmount = value;
            OnCurrencyUpdated.SafeInvoke(_currencyAmount);
        }
    }

    public string SchoolYear { get; set; }

    public string AvatarSerializedFeatures { get; set; }

    public override void Init()
    {
        base.Init();

        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Leaves userName, userId, emojiId, SchoolYear and the callbacks as they are.
    /// </summary>
    public void ResetAll()
    {
        _ingredients.Clear();
        _products.Clear();
        BoughtRecipesSet.Clear();
        CapturedMonsterSet.Clear();
        CapturedMonsterBestiaryDict.Clear();
        ClosetItems.Clear();
        DrawingList.Clear();
        AvatarSerializedFeatures = null;
        levelPicturesEnabled = null;

        // Goes through the property, not the field, so OnCurrencyUpdated fires with 0.
        CurrencyAmount = 0;
        OnIngredientsUpdated.SafeInvoke(_ingredients);
        OnProductsUpdated.SafeInvoke(_products);
    }

    #region INGREDIENTS
    public int GetIngredientCount(IngredientData ingredientData)
    {
        int count;
        // A missing ingredient counts as 0, and reading it adds no entry.
        return _ingredients.TryGetValue(ingredientData, out count) ? count : 0;
    }

    public void AddIngredient(IngredientData ingredientData, int amount)
    {
        // Nothing clamps the result: with 3 held, removing 5 stores -2. Adding 0 still creates an
        // entry and raises the callback.
        _ingredients[ingredientData] = GetIngredientCount(ingredientData) + amount;
        OnIngredientsUpdated.SafeInvoke(_ingredients);
    }

    public void RemoveIngredient(IngredientData ingredientData, int amount)
    {
        // Removal is addition of the negated amount, so it raises OnIngredientsUpdated too.
        AddIngredient(ingredientData, -amount);
    }
    #endregion

    #region PRODUCTS
    public int GetProductCount(ProductData productData)
    {
        int count;
        return _products.TryGetValue(productData, out count) ? count : 0;
    }

    public void AddProduct(ProductData productData, int amount)
    {
        _products[productData] = GetProductCount(productData) + amount;
        // The whole-dictionary callback runs first, then the one for the single product.
        OnProductsUpdated.SafeInvoke(_products);
        OnProductUpdated.SafeInvoke(productData);
    }

    public void RemoveProduct(ProductData productData, int amount)
    {
        AddProduct(productData, -amount);
    }
    #endregion

    #region MONSTERS
    /// <summary>
    /// Returns the live set, not a copy.
    /// </summary>
    public ICollection<MonsterData> GetCapturedMonsters()
    {
        return CapturedMonsterSet;
    }

    /// <summary>
    /// Linear scan of the set, so the order is the set's enumeration order.
    /// </summary>
    public List<MonsterData> GetCapturedBestiaryMonsters(int page)
    {
        List<MonsterData> monsters = new List<MonsterData>();
        foreach (MonsterData monsterData in CapturedMonsterSet)
        {
            if (monsterData.bestiaryPage == page)
            {
                monsters.Add(monsterData);
            }
        }
        return monsters;
    }

    /// <summary>
    /// A won "Gallanix starts" battle is kept on the monster it stands for, as that monster's empathy medal.
    /// </summary>
    public void AddCapturedMonster(MonsterData monsterData)
    {
        // For example, a won gallanixStarts battle whose relatedMonsterData is M records M, and
        // the battle's own MonsterData never enters the set.
        MonsterData capturedMonster = monsterData;
        if (monsterData.gallanixStarts && monsterData.relatedMonsterData != null)
        {
            capturedMonster = monsterData.relatedMonsterData;
        }

        CapturedMonsterSet.Add(capturedMonster);
        // An existing unlock string is kept, so earlier reveals survive a recapture.
        if (!CapturedMonsterBestiaryDict.ContainsKey(capturedMonster))
        {
            CapturedMonsterBestiaryDict.Add(capturedMonster, NewBestiaryEntry);
        }

        // The references differ only when the capture was redirected above.
        if (capturedMonster != monsterData)
        {
            // PadRight stretches a shorter stored string to five chars so index 4 exists, e.g.
            // "10" becomes "10000" and then "10001"; a longer string keeps its extra chars.
            StringBuilder entry = new StringBuilder(CapturedMonsterBestiaryDict[capturedMonster].PadRight(NewBestiaryEntry.Length, '0'));
            entry[EmpathyMedalIndex] = '1';
            CapturedMonsterBestiaryDict[capturedMonster] = entry.ToString();
        }
    }
    #endregion
}
