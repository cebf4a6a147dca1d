/*
 * Loads the PlayerProductData assets under Resources/Products once, on singleton registration, and
 * keeps them across scenes. One pass builds three views: a dictionary of every loaded product by
 * ID with disabled ones included, a list of enabled products, and the subset of that list flagged
 * infinite in at least one level. IsProductInfiniteInLevel takes the level number from the active
 * scene's name and checks it against the product's per-level flags.
 */
using Gallanix.BattleSystem;
using TelneRen.Utils;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Gallanix.LabSystem
{
    public class ProductManager : MonoSingleton<ProductManager>
    {
        private List<ProductData> productList;
        private List<ProductData> infiniteProductList;
        private Dictionary<string, ProductData> productDict;

        /// <summary>
        /// Player products infinite in at least one level
        /// </summary>
        public IEnumerable<ProductData> InfiniteProducts
        {
            get { return infiniteProductList; }
        }

        public override void Init()
        {
            base.Init();

            LoadAllProducts();

            DontDestroyOnLoad(gameObject);
        }

        private void LoadAllProducts()
        {
            productList = new List<ProductData>();
            infiniteProductList = new List<ProductData>();
            productDict = new Dictionary<string, ProductData>();

            foreach (PlayerProductData productData in Resources.LoadAll<PlayerProductData>("Products"))
            {
                // With duplicate IDs the first asset is kept; later ones are logged and skipped
                // entirely.
                if (productDict.ContainsKey(productData.ID))
                {
                    Debug.LogWarning("Product dictionary already contains: " + productData.ID);
                    continue;
                }

                productDict.Add(productData.ID, productData);
                // Disabled products can still be fetched by ID, but they never enter the enabled
                // or infinite lists.
                if (productData.disabled)
                {
                    continue;
                }

                productList.Add(productData);
                // IndexOf with true finds any level flag that is set; a result of -1 means none
                // are.
                if (productData.infiniteInLevel != null && System.Array.IndexOf(productData.infiniteInLevel, true) >= 0)
                {
                    infiniteProductList.Add(productData);
                }
            }
        }

        public ProductData GetProductFromId(string productId)
        {
            ProductData productData;
            return productDict.TryGetValue(productId, out productData) ? productData : null;
        }

        /// <summary>
        /// A random product to trade for, never a plunger
        /// </summary>
        public ProductData GetRandomProduct()
        {
            // The cast holds because only PlayerProductData assets are loaded into the list.
            List<ProductData> products = productList.FindAll(product => (product as PlayerProductData).category != PlayerProductData.Category.PLUNGER);
            return products[Random.Range(0, products.Count)];
        }

        /// <summary>
        /// Infinite in the level being played ("Level-N"; the tutorial counts as level 1)
        /// </summary>
        public bool IsProductInfiniteInLevel(ProductData productData)
        {
            string sceneName = SceneManager.GetActiveScene().name;
            int level;
            // Only names of the form "Level-" plus a number get past here. Any other scene name,
            // or "Level-" followed by text, gives false.
            if (!sceneName.StartsWith("Level-") || !int.TryParse(sceneName.Substring("Level-".Length), out level))
            {
                return false;
            }

            // Levels outside 1 to 5 read the nearest end flag, so "Level-9" checks
            // infiniteInLevel[4] and "Level-0" checks infiniteInLevel[0].
            int levelIndex = Mathf.Clamp(level, 1, 5) - 1;
            return productData.infiniteInLevel != null && levelIndex < productData.infiniteInLevel.Length && productData.infiniteInLevel[levelIndex];
        }
    }
}
