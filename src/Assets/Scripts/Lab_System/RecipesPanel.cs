using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TelneRen.Utils;
using TelneRen.Pooling;

namespace Gallanix.LabSystem
{
    // used for Recipe Panel
    public class RecipesPanel : OptimizedGameObject
    {
        [Header("General")]
        public RectTransform sidePanel; // move for transition
        public GameObject recipeScrollRectContent; // parent obj for spawned objects
        public PooledObject recipeHolder;
        public Image background; // for side panel transition, click outside to transition
        public Text currencyLabel;
        public GameObject currencyHolder;

        [Header("Animation")]
        // just in case queued changes (spam click show/hide), not that important
        private Coroutine deactivateBgCoroutine;

        // store recipe holders
        private List<RecipeHolder> recipeHolderList;

        private void Start()
        {
            // create pool for recipe holder
            PoolManager.Instance.CreatePoolForPrefab(recipeHolder);

            CreateRecipeHolders();
            // Start off-screen, shifted right by the panel's own width. Hide slides back to this
            // same x.
            sidePanel.anchoredPosition = new Vector2(sidePanel.sizeDelta.x, sidePanel.anchoredPosition.y);
            background.gameObject.SetActive(false);
        }

        private void OnEnable()
        {
            // add currency updated function to playerdata manager
            if (PlayerDataManager.Instance != null)
            {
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

        public void Show()
        {
            // Drop any running slide so Show and Hide don't tween the panel in opposite
            // directions.
            DOTween.Kill(sidePanel);

            // move into view
            sidePanel.DOAnchorPosX(0f, 0.5f).SetEase(Ease.InOutExpo);

            // stop deactivating, prevent weird conflicts
            if (deactivateBgCoroutine != null)
            {
                // Cancel a pending deactivation from a recent Hide. Otherwise it could switch the
                // background off after it has been shown again.
                StopCoroutine(deactivateBgCoroutine);
            }

            // activate background and show
            background.gameObject.SetActive(true);
            background.raycastTarget = true; // when hidden, will block itself, need to enable to click outside
            // Reset to transparent so the fade always starts from 0 alpha, wherever an interrupted
            // fade left it.
            background.color = new Color(0f, 0f, 0f, 0f);
            background.DOFade(0.5f, 0.5f);

            // set currency amount
            int currency = PlayerDataManager.Instance.CurrencyAmount;
            currencyLabel.text = currency.ToString();

            // handle all recipe holders that they have enough currency
            for (int i = 0; i < recipeHolderList.Count; i++)
            {
                // Holders only receive currency events while enabled. Refreshing here makes every
                // buy button match the balance at the moment the panel opens.
                recipeHolderList[i].HandleCurrencyUpdated(currency);
            }

            // The currency appears at 0.45s, just before the 0.5s slide ends. Hide cancels this
            // call, so a quick close won't show it.
            Invoke("ShowCurrency", 0.45f);
        }

        private void ShowCurrency()
        {
            currencyHolder.SetActive(true);
        }

        public void Hide()
        {
            DOTween.Kill(sidePanel);

            // move out of view
            sidePanel.DOAnchorPosX(sidePanel.sizeDelta.x, 0.5f).SetEase(Ease.InOutExpo);

            // stop deactivating, prevent weird conflicts
            if (deactivateBgCoroutine != null)
            {
                StopCoroutine(deactivateBgCoroutine);
            }

            // make the alpha 0 immediately and fade
            // disable background
            background.raycastTarget = false;
            background.color = new Color(0f, 0f, 0f, 0.5f);
            background.DOFade(0f, 0.5f);
            // The delay matches the 0.5s fade, so the background is deactivated only once it is
            // fully transparent.
            deactivateBgCoroutine = StartCoroutine(DeactivateBackground(0.5f));

            CancelInvoke("ShowCurrency");
            currencyHolder.SetActive(false);
        }

        private IEnumerator DeactivateBackground(float delay)
        {
            yield return new WaitForSeconds(delay);

            background.gameObject.SetActive(false);
        }

        public void CreateRecipeHolders()
        {
            // create recipe holders
            // initialize recipe holder
            if (recipeHolderList == null)
            {
                // The list is never cleared. Each call appends one more holder per recipe.
                recipeHolderList = new List<RecipeHolder>();
            }

            foreach (RecipeData recipeData in MonoSingleton<RecipeManager>.Instance.RecipeList)
            {
                // SetParent keeps the world transform, so the local position and scale are reset
                // afterwards. Each holder becomes the last child, so display order follows
                // RecipeList.
                RecipeHolder recipeObj = PoolManager.Instance.Spawn(recipeHolder, null).GetComponent<RecipeHolder>();
                recipeObj.SetRecipeData(recipeData);
                recipeObj.transform.SetParent(recipeScrollRectContent.transform);
                recipeObj.transform.localPosition = Vector3.zero;
                recipeObj.transform.localScale = Vector3.one;

                // add to recipe holder list
                recipeHolderList.Add(recipeObj.GetComponent<RecipeHolder>());
            }
        }

        private void HandleCurrencyUpdated(int currency)
        {
            currencyLabel.text = currency.ToString();
        }
    }
}
