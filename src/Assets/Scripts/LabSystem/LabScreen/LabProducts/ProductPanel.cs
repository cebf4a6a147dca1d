/*
 * Shows the player's product inventory in a sliding panel. Ordinary products appear as emojis
 * under emojiDisplay. Platforming products appear as pooled PlatformProductHolder entries under
 * platformEmojiDisplay, one per product ID. UpdateEmojiDisplay rebuilds the view from
 * PlayerDataManager products on Start, on every Show, and whenever OnProductsUpdated fires while
 * the panel is enabled. Clear only removes emojis, so platform holders persist in
 * productHolderDict and have their counters updated in place. Hide and Show tween the panel's y
 * position and the arrow rotation, and play a sound.
 */
using Gallanix.BattleSystem;
using DG.Tweening;
using TelneRen.Pooling;
using TelneRen.Utils;
using System.Collections.Generic;
using UnityEngine;

namespace Gallanix.LabSystem
{
	public class ProductPanel : OptimizedGameObject {
		public GameObject emojiDisplay;
		public GameObject platformEmojiDisplay;
		public RectTransform decorator;
		public ProductData plungerProductData;
		public RectTransform panelArrows;

		public AudioClip showSFX;
		public AudioClip hideSFX;

		private Emoji tempEmoji;

		public PooledObject productHolderObj;
		/// <summary>
		/// Keyed by product ID, so each platforming product gets a single holder that later
		/// refreshes reuse instead of spawning another.
		/// </summary>
		private Dictionary<string, PlatformProductHolder> productHolderDict;

		private bool quitting;

		private void Awake() {
			productHolderDict = new Dictionary<string, PlatformProductHolder>();
			// The pool has to exist before Start calls UpdateEmojiDisplay, which spawns holders
			// from it.
			MonoSingleton<PoolManager>.Instance.CreatePoolForPrefab(productHolderObj);

		}

		void Start() {
			UpdateEmojiDisplay(MonoSingleton<PlayerDataManager>.Instance.Products);
			// The panel refreshes once and then starts in its hidden position.
			Hide();
		}

		private void OnEnable() {
			MonoSingleton<PlayerDataManager>.Instance.OnProductsUpdated += OnProductsUpdated;

		}

		private void OnDisable() {
			if (!quitting) // Debug was throwing error when exiting play mode
			{
				MonoSingleton<PlayerDataManager>.Instance.OnProductsUpdated -= OnProductsUpdated;

			}
		}

		private void OnApplicationQuit() {
			// Unity calls OnApplicationQuit before objects are disabled at shutdown, so this flag
			// is already set when OnDisable runs during quit.
			quitting = true;
		}

		/// <summary>
		/// Builds the view in two passes. First it adds products that are infinite in this level,
		/// then it adds entries from the inventory keys. Keys that are infinite are skipped in the
		/// second pass so they are not added twice. Non-platforming products get one emoji per
		/// unit, so a count of 3 creates three emojis.
		/// </summary>
		public void UpdateEmojiDisplay(Dictionary<ProductData, int> emojiInventory) {
			Clear();

			List<ProductData> emojiKeyList = new List<ProductData> ();
			emojiKeyList.AddRange (emojiInventory.Keys);

			foreach (ProductData product in MonoSingleton<ProductManager>.Instance.InfiniteProducts) {
				if (MonoSingleton<ProductManager>.Instance.IsProductInfiniteInLevel(product)) {

					// Each product here is read as PlayerProductData; the category check relies on
					// that cast.
					if ((product as PlayerProductData).category == PlayerProductData.Category.PLATFORMING) {
						if (!productHolderDict.ContainsKey(product.ID)) {
							var productHolderGO = (MonoSingleton<PoolManager>.Instance.SpawnAt(productHolderObj, Vector3.zero, Quaternion.identity, platformEmojiDisplay.transform, gameObject)).gameObject;
							productHolderGO.GetComponent<PlatformProductHolder>().SetProductData((PlayerProductData)product);
							// Infinite platforming products always show a counter of 99.
							productHolderGO.GetComponent<PlatformProductHolder>().Counter = 99;
							productHolderDict.Add(product.ID, productHolderGO.GetComponent<PlatformProductHolder>());
						} else {
							productHolderDict[product.ID].Counter = 99;
						}
					} else {
						tempEmoji = EmojiManager.CreateEmojiFromProductData(product);
						tempEmoji.SetInteractable(true);
						tempEmoji.transform.SetParent(emojiDisplay.transform);
						tempEmoji.transform.localScale = Vector3.one;
						tempEmoji.GetComponent<RectTransform>().localPosition = Vector3.zero;
					}
				}
			}

			foreach (ProductData product in emojiKeyList) {
				if (MonoSingleton<ProductManager>.Instance.IsProductInfiniteInLevel(product)) {
					continue;
				}
				// The plunger product is never shown from the inventory pass.
				if (product != plungerProductData) {
					if (emojiInventory [product] > 0) {
						for (int i = 0; i < emojiInventory [product]; i++) {
							if ((product as PlayerProductData).category == PlayerProductData.Category.PLATFORMING) {
								if (!productHolderDict.ContainsKey(product.ID)) {
									var productHolderGO = (MonoSingleton<PoolManager>.Instance.SpawnAt(productHolderObj, Vector3.zero, Quaternion.identity, platformEmojiDisplay.transform, gameObject)).gameObject;
									productHolderGO.GetComponent<PlatformProductHolder>().SetProductData((PlayerProductData)product);
									// The counter comes from PlayerDataManager.GetProductCount,
									// not from the emojiInventory argument.
									productHolderGO.GetComponent<PlatformProductHolder>().Counter = MonoSingleton<PlayerDataManager>.Instance.GetProductCount(product);
									productHolderDict.Add(product.ID, productHolderGO.GetComponent<PlatformProductHolder>());
								} else {
									productHolderDict[product.ID].Counter = MonoSingleton<PlayerDataManager>.Instance.GetProductCount(product);
								}
							} else {
								tempEmoji = EmojiManager.CreateEmojiFromProductData(product);
								tempEmoji.SetInteractable(true);
								tempEmoji.transform.SetParent(emojiDisplay.transform);
								tempEmoji.transform.localScale = Vector3.one;
								tempEmoji.GetComponent<RectTransform>().localPosition = Vector3.zero;
							}
						}
					} else if (productHolderDict.ContainsKey(product.ID)) {
						productHolderDict[product.ID].Counter = emojiInventory [product];
					}

				}
			}
		}

		public void Clear() {
			// Only emojiDisplay children are destroyed; holders under platformEmojiDisplay stay
			// alive.
			for (int i = emojiDisplay.transform.childCount - 1; i >= 0; i--) {
				Destroy(emojiDisplay.transform.GetChild(i).gameObject);
			}
		}

		public void ToggleHideShow(bool show) {
			if (show)
			{
				Show();
			} else
			{
				Hide();
			}
		}

		public void Hide() {
			// Slides down by the panel height minus the decorator height, leaving only the
			// decorator strip visible. For example, a height of 400 and a decorator of 60 gives y
			// = -340.
			CachedRectTransform.DOAnchorPosY(-(CachedRectTransform.sizeDelta.y - decorator.sizeDelta.y), 0.5f).SetEase(Ease.OutExpo);

			// Stops any running arrow rotation before starting the new one. The arrows point at
			// 180° when hidden and 0° when shown.
			DOTween.Kill(panelArrows);
			panelArrows.DOLocalRotate(Vector3.zero + new Vector3(0, 0, 180), 0.5f).SetEase(Ease.OutExpo);

			CachedAudioSource.Play(hideSFX);
		}

		public void Show() {
			// Refreshes the contents before the panel slides into view.
			UpdateEmojiDisplay(MonoSingleton<PlayerDataManager>.Instance.Products);

			CachedRectTransform.DOAnchorPosY(0, 0.5f).SetEase(Ease.OutExpo);

			DOTween.Kill(panelArrows);
			panelArrows.DOLocalRotate(Vector3.zero + new Vector3(0, 0, 0), 0.5f).SetEase(Ease.OutExpo);

			CachedAudioSource.Play(showSFX);
		}

		private void OnProductsUpdated(Dictionary<ProductData, int> productDict) {
			UpdateEmojiDisplay(productDict);
		}
	}
}
