/*
 * Builds and controls the tray of product emojis the player picks from in battle. While this
 * component is enabled, the tray is rebuilt from an inventory dictionary whenever
 * PlayerDataManager reports updated products. Every emoji's click goes through EmojiSelected,
 * which passes the product to OnPlayerEmojiSelected only after EnableSelection has been called.
 * Show and Hide slide the tray up and down.
 */
using System.Collections.Generic;
using Gallanix.LabSystem;
using DG.Tweening;
using TelneRen.Extensions;
using TelneRen.Utils;
using UnityEngine;
using UnityEngine.Events;

namespace Gallanix.BattleSystem
{

    /// <summary>
    /// A UnityEvent carrying the chosen product; it is serializable so listeners can be set in the
    /// Inspector.
    /// </summary>
    [System.Serializable]
	public class OnPlayerEmojiSelected : UnityEvent<ProductData>{}
	public class EmojiSelectionArea : MonoBehaviour
	{
        public OnPlayerEmojiSelected OnPlayerEmojiSelected;

        public GameObject emojiDisplay;
        public RectTransform decorator;
        /// <summary>
        /// A scratch reference reused for each emoji created in UpdateEmojiDisplay.
        /// </summary>
        Emoji tempEmoji;

        RectTransform _cachedRectTransform;

        /// <summary>
        /// False by default, so clicks are ignored until EnableSelection is called.
        /// </summary>
        bool canSelect;

        void Awake()
        {
            // The event is created here when none was assigned, so listeners can be added and
            // EmojiSelected can invoke it.
            if (OnPlayerEmojiSelected == null)
            {
                OnPlayerEmojiSelected = new OnPlayerEmojiSelected();
            }

            _cachedRectTransform = GetComponent<RectTransform>();
        }

        private void OnEnable()
        {
            // This subscription is paired with the one in OnDisable, so a disabled tray does not
            // rebuild; it is skipped when the manager does not exist yet.
            if(PlayerDataManager.Instance != null)
            {
                PlayerDataManager.Instance.OnProductsUpdated += HandleOnProductsUpdated;
            }
        }

        private void OnDisable()
        {
            if (PlayerDataManager.Instance != null)
            {
                PlayerDataManager.Instance.OnProductsUpdated -= HandleOnProductsUpdated;
            }
        }

        public void UpdateEmojiDisplay(Dictionary<ProductData, int> emojiInventory)
        {
            // Old emojis are removed first, and the inventory keys are shuffled so the emoji order
            // changes between rebuilds.
            Clear();

            List<ProductData> keys = new List<ProductData>();
            keys.AddRange(emojiInventory.Keys);
            keys.Shuffle();
            
            // Infinite products available in this level that the player does not hold still get
            // one emoji each.
            foreach (ProductData infiniteProductData in ProductManager.Instance.InfiniteProducts)
            {
                if (!emojiInventory.ContainsKey(infiniteProductData) &&
                    ProductManager.Instance.IsProductInfiniteInLevel(infiniteProductData))
                {
                    tempEmoji = EmojiManager.CreateEmojiFromProductData(infiniteProductData);
                    tempEmoji.SetInteractable(true);

                    tempEmoji.transform.SetParent(emojiDisplay.transform);
                    tempEmoji.transform.localScale = Vector3.one;
                    tempEmoji.GetComponent<RectTransform>().localPosition = Vector3.zero;
                    tempEmoji.OnClick.AddListener(EmojiSelected);
                }
            }

            foreach (ProductData productData in keys)
            {
                // Disabled products in the inventory are skipped entirely.
                if(productData.disabled)
                {
                    continue;
                }

                // A product that is infinite in this level gets a single emoji whatever its count;
                // any other product gets one emoji per unit held, so a count of 3 gives three
                // emojis.
                if(ProductManager.Instance.IsProductInfiniteInLevel(productData))
                {
                    tempEmoji = EmojiManager.CreateEmojiFromProductData(productData);
                    tempEmoji.SetInteractable(true);

                    tempEmoji.transform.SetParent(emojiDisplay.transform);
                    tempEmoji.transform.localScale = Vector3.one;
                    tempEmoji.GetComponent<RectTransform>().localPosition = Vector3.zero;
                    tempEmoji.OnClick.AddListener(EmojiSelected);
                }
                else
                {
                    for (int i = 0; i < emojiInventory[productData]; i++)
                    {
                        tempEmoji = EmojiManager.CreateEmojiFromProductData(productData);
                        tempEmoji.SetInteractable(true);

                        tempEmoji.transform.SetParent(emojiDisplay.transform);
                        tempEmoji.transform.localScale = Vector3.one;
                        tempEmoji.GetComponent<RectTransform>().localPosition = Vector3.zero;
                        tempEmoji.OnClick.AddListener(EmojiSelected);
                    }
                }
            }
        }

        public void Clear()
        {
            for(int i = emojiDisplay.transform.childCount - 1; i >= 0; i--)
            {
                Destroy(emojiDisplay.transform.GetChild(i).gameObject);
            }
        }

        public void Hide()
        {
            // The tray slides down so only the decorator strip stays visible; with a height of 300
            // and a decorator of 60, it moves to y -240.
            _cachedRectTransform.DOAnchorPosY(-(_cachedRectTransform.sizeDelta.y - decorator.sizeDelta.y), 0.5f).SetEase(Ease.OutExpo);
        }

        public void Show()
        {
            _cachedRectTransform.DOAnchorPosY(0, 0.5f).SetEase(Ease.OutExpo);
        }

        public void EnableSelection()
        {
            canSelect = true;
        }

        public void DisableSelection()
        {
            canSelect = false;
        }

        void EmojiSelected(ProductData productData)
        {
            if (canSelect &&
                OnPlayerEmojiSelected != null)
            {
                OnPlayerEmojiSelected.Invoke(productData);
            }
        }

        void HandleOnProductsUpdated(Dictionary<ProductData, int> productDict)
        {
            UpdateEmojiDisplay(productDict);
        }

    }
}
