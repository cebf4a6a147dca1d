/*
 * A pooled row in the recipe panel that shows one recipe's product image, name and price and lets
 * the player buy it or expand its list of ingredient combinations. SetRecipeData has to run before
 * the other public methods, because they all read the cached recipe. Expanding spawns a
 * combination row and a separator for each combination, waits one frame, then tweens the
 * LayoutElement's preferred height to the info height plus the combination height. Collapsing
 * tweens back to the info height and despawns the rows when the tween finishes. While enabled, it
 * follows PlayerDataManager's currency events to switch the purchase button on or off.
 */
using System.Collections;
using UnityEngine;
using TelneRen.Pooling;
using TelneRen.Utils;
using UnityEngine.UI;
using DG.Tweening;
using Gallanix.LabSystem;

// Recipe Holder in recipe panel
public class RecipeHolder : OptimizedPooledObject
{
    [Header("General")]
    public Image productImage;
    public Text productNameLabel;
    public Text priceLabel;
    public Image clickableImage; // used for clicking

    [Header("Purchase system")]
    public GameObject purchaseButtonHolder;
    public Button purchaseButton;
    public GameObject priceSection; // hides again when purchased

    [Header("Combination")]
    public RectTransform combinationHolder;
    public RectTransform recipeInfoHolder;

    [Header("Prefabs")]
    public PooledObject combinationObj;
    public PooledObject recipeSeparator;

    private LayoutElement _layoutElement;

    private bool _shown;
    private RecipeData _cachedRecipe; // set through SetRecipeData

    // animation
    private Tween tween;
    private Coroutine animationCoroutine;

    private void Awake()
    {
        _layoutElement = GetComponent<LayoutElement>();
        // The row starts collapsed: only the info section's height is reserved.
        _layoutElement.preferredHeight = recipeInfoHolder.sizeDelta.y; //starting height
        
        // Create prefabs for combination and separator
        PoolManager.Instance.CreatePoolForPrefab(combinationObj);
        // Both pools are created up front so the SpawnAt calls in ShowCombinationsCoroutine have
        // pools to draw from.
        PoolManager.Instance.CreatePoolForPrefab(recipeSeparator);
    }

    private void OnEnable()
    {
        // add currency updated function to playerdata manager
        if (PlayerDataManager.Instance != null)
        {
            // This is paired with the removal in OnDisable. If the manager doesn't exist yet when
            // the row is enabled, no subscription is made.
            PlayerDataManager.Instance.OnCurrencyUpdated += HandleCurrencyUpdated;
        }
    }

    private void OnDisable()
    {
        // remove functions
        if (PlayerDataManager.Instance != null)
        {
            PlayerDataManager.Instance.OnCurrencyUpdated -= HandleCurrencyUpdated;
        }
    }

    // public functions
    public void ShowHide()
    {
        if (animationCoroutine != null)
        {
            StopCoroutine(animationCoroutine);
        }

        // Kill(true) completes the running height tween before killing it. If a collapse is
        // mid-flight, its OnComplete despawns the old rows before new ones can be spawned.
        tween.Kill(true);

        if (_shown)
        {
            HideCombinations();
            _shown = false;
        }
        else
        {
            ShowCombinations();
            _shown = true;
        }
    }

    public void SetRecipeData(RecipeData recipeData)
    {
        // This is cached first because SetPurchasedStatus reads the product ID and price from it.
        _cachedRecipe = recipeData;
        productImage.sprite = recipeData.product.sprite;
        productNameLabel.text = recipeData.product.GetName();
        priceLabel.text = recipeData.Price.ToString();

        // set up purchase status
        SetPurchasedStatus();
    }

    public void SetPurchasedStatus()
    {
        // check if bought
        if (PlayerDataManager.Instance.BoughtRecipesSet.Contains(_cachedRecipe.product.ID))
        {
            // if bought, disable purchase things
            purchaseButtonHolder.SetActive(false);
            priceSection.SetActive(false);
            clickableImage.enabled = true;
        }
        else
        {
            // if not bought, enable purchase things, can't show/hide till bought
            purchaseButtonHolder.SetActive(true);
            priceSection.SetActive(true);
            // Applies the current balance at once, so the button state is right without waiting
            // for a currency event.
            HandleCurrencyUpdated(PlayerDataManager.Instance.CurrencyAmount);
            clickableImage.enabled = false;
        }
    }

    public void ShowCombinations()
    {
        StartCoroutine(ShowCombinationsCoroutine());
    }

    public IEnumerator ShowCombinationsCoroutine()
    {
        Debug.Log("ShowCombinations");

        GameObject go;

        Debug.Log("Total height: " + (combinationHolder.sizeDelta.y + recipeInfoHolder.sizeDelta.y));

        // recipe data
        foreach (RecipeData.IngredientCombination ic in _cachedRecipe.combinationList)
        {
            // Each combination adds a row followed by a separator, so n combinations give 2n
            // children.
            go = PoolManager.Instance.SpawnAt(combinationObj, Vector3.zero, Quaternion.identity, combinationHolder.transform, this.gameObject).gameObject;
            RecipeCombination rc = go.GetComponent<RecipeCombination>();
            rc.SetCombinationData(ic, _cachedRecipe.product);

            go = PoolManager.Instance.SpawnAt(recipeSeparator, Vector3.zero, Quaternion.identity, combinationHolder.transform, this.gameObject).gameObject;

        }

        // Gives the layout one frame to size combinationHolder around the new rows before its
        // sizeDelta.y is read as the target height.
        yield return new WaitForEndOfFrame();

        // expand preferred height
        tween = DOTween.To(() => _layoutElement.preferredHeight, x => _layoutElement.preferredHeight = x, combinationHolder.sizeDelta.y + recipeInfoHolder.sizeDelta.y, 1f).SetEase(Ease.OutExpo);
    }

    public void HideCombinations()
    {
        Debug.Log("HideCombinations");

        // shrink preferred height
        Debug.Log("Total height: " + recipeInfoHolder.sizeDelta.y);
        // Despawning waits for OnComplete, so the rows stay visible while the height shrinks over
        // one second.
        tween = DOTween.To(() => _layoutElement.preferredHeight, x => _layoutElement.preferredHeight = x, recipeInfoHolder.sizeDelta.y, 1f).SetEase(Ease.OutExpo).OnComplete(DespawnCombinations);
    }

    /// <summary>
    /// Iterating from the last child down keeps the remaining indices valid if a despawn removes a
    /// child from combinationHolder.
    /// </summary>
    private void DespawnCombinations()
    {
        // despawn combinationHolder children
        PooledObject po;

        // reverse order for-loop
        for (int i = combinationHolder.childCount - 1; i >= 0; i--)
        {
            po = combinationHolder.GetChild(i).GetComponent<PooledObject>();

            // Children without a PooledObject are left in place.
            if (po != null)
            { // despawn
                po.Despawn();
            }
        }
    }

    public void PurchaseRecipe()
    {
        // if not bought yet and enough currency, buy
        if (!PlayerDataManager.Instance.BoughtRecipesSet.Contains(_cachedRecipe.product.ID) && PlayerDataManager.Instance.CurrencyAmount >= _cachedRecipe.Price)
        {
            // add bought products to set
            PlayerDataManager.Instance.BoughtRecipesSet.Add(_cachedRecipe.product.ID);

            // subtract amount
            PlayerDataManager.Instance.CurrencyAmount -= _cachedRecipe.Price;

            // After a purchase the combinations open right away. Setting _shown means the next
            // ShowHide collapses them.
            ShowCombinations();
            _shown = true;
        }

        // Runs whether or not the purchase went through, refreshing the button, price section and
        // clickable image.
        SetPurchasedStatus();
    }

    public void HandleCurrencyUpdated(int currency)
    {
        // The comparison is strict. With a price of 150, a balance of 149 disables the button and
        // 150 enables it.
        if (currency < _cachedRecipe.Price)
        {
            purchaseButton.interactable = false;
        }
        else
        {
            purchaseButton.interactable = true;
        }
    }
}
