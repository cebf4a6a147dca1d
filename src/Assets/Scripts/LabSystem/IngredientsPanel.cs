/*
 * Builds the lab's grid of ingredient holders, choosing which ingredients appear from the player's
 * level and inventory. It relays holder input to the parent LabPanel, passing clicks and drag
 * starts only when the holder has stock. Holders come from a pool, and the grid is rebuilt on
 * enable and in Start whenever the level differs from the last build, and on every call in the
 * Level-0 scene. Counts refresh through PlayerDataManager's OnIngredientsUpdated event while
 * enabled and are reduced by what sits in the two mixer slots. After each rebuild, a coroutine
 * sets the grid's row or column constraint at the end of the frame.
 */
using TelneRen.Pooling;
using TelneRen.Utils;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Gallanix.LabSystem
{
    public class IngredientsPanel : MonoBehaviour
    {
        public GridLayoutGroup ingredientGrid;
        public PooledObject ingredientHolderObj;

        /// <summary>
        /// Keyed by IngredientData.ID and holding only the holders currently shown in the grid.
        /// </summary>
        private Dictionary<string, IngredientHolder> ingredientHolderDict;

        private LabPanel labPanel;
        private bool quitting = false;

        [SerializeField]
        private bool forceLevel;
        [SerializeField, Range(1, 5)]
        private int forceLevelInt;

        private void Awake()
        {
            ingredientHolderDict = new Dictionary<string, IngredientHolder>();
            labPanel = GetComponentInParent<LabPanel>();

            // Awake runs before OnEnable, so the pool exists before the first
            // CreateIngredientHolders spawns from it.
            MonoSingleton<PoolManager>.Instance.CreatePoolForPrefab(ingredientHolderObj);
        }

        /// <summary>
        /// -1 never equals a clamped level of 1 to 5, so the first check outside Level-0 always
        /// builds.
        /// </summary>
        private int previousLevel = -1;

        void Start()
        {
            UpdateIfCurrentLevelChanged();
            StartCoroutine(AdjustIngredientGrid());
        }

        private void OnEnable()
        {
            UpdateIfCurrentLevelChanged();
            MonoSingleton<PlayerDataManager>.Instance.OnIngredientsUpdated += UpdateIngredients;
        }

        private void OnDisable()
        {
            // Skips unsubscribing when the manager instance is null, for example if it was
            // destroyed first.
            if (MonoSingleton<PlayerDataManager>.Instance != null)
            {
                MonoSingleton<PlayerDataManager>.Instance.OnIngredientsUpdated -= UpdateIngredients;
            }
        }

        public void ProcessIngredientHolderClick(IngredientHolder ingredientHolder)
        {
            // A count of zero or less makes the click do nothing.
            if (ingredientHolder.Counter > 0)
            {
                labPanel.ProcessIngredientHolderClick(ingredientHolder);
            }
        }

        public void ProcssIngredientHolderBeginDrag(PointerEventData eventData, IngredientHolder ingredientHolder)
        {
            if (ingredientHolder.Counter > 0)
            {
                labPanel.ProcssIngredientHolderBeginDrag(eventData, ingredientHolder);
            }
        }

        public void ProcssIngredientHolderDrag(PointerEventData eventData)
        {
            // Drag and end-drag pass through without a count check, so LabPanel receives them even
            // when the begin-drag was filtered out.
            labPanel.ProcssIngredientHolderDrag(eventData);            
        }

        public void ProcssIngredientHolderEndDrag(PointerEventData eventData, IngredientHolder ingredientHolder)
        {
            labPanel.ProcssIngredientHolderEndDrag(eventData, ingredientHolder);           
        }

        public IngredientHolder GetIngredientHolderForID(string id)
        {
            // Returns null for unknown IDs, and also before Awake has created the dictionary.
            if (ingredientHolderDict != null && ingredientHolderDict.ContainsKey(id))
            {
                return ingredientHolderDict[id];
            }
            return null;
        }

        public void UpdateIngredients(Dictionary<IngredientData, int> ingredientDict)
        {
            // Only IDs already in the grid are updated; a newly owned ingredient gets no holder
            // until the next rebuild.
            foreach (KeyValuePair<IngredientData, int> kvp in ingredientDict)
            {
                if (ingredientHolderDict.ContainsKey(kvp.Key.ID))
                {
                    ingredientHolderDict[kvp.Key.ID].Counter = kvp.Value;
                }
            }

            //Actualiza el contador desde menos del holder xq ya están en el mix
            for (int i = 0; i < 2; i++)
            {
                // Subtracts slot contents from the shown counts: owning 5 with 2 of the same
                // ingredient in slot 0 shows x3. LabPanel's ingredientDataArr and
                // ingredientsInSlotsArr must each hold at least two entries.
                if(labPanel.ingredientDataArr[i] != null && 
                    ingredientHolderDict.ContainsKey(labPanel.ingredientDataArr[i].ID))
                {
                    ingredientHolderDict[labPanel.ingredientDataArr[i].ID].Counter -= labPanel.ingredientsInSlotsArr[i];
                }
            }            
        }

        private void UpdateIfCurrentLevelChanged()
        {
            if (SceneManager.GetActiveScene().name == "Level-0")
            {
                CreateIngredientHolders(1);
                StartCoroutine(AdjustIngredientGrid());
            }
            else
            {

                // A SchoolYear that doesn't parse leaves 0, which the clamp raises to 1; "7"
                // becomes 5.
                int.TryParse(MonoSingleton<PlayerDataManager>.Instance.SchoolYear, out int currentLevel);
                currentLevel = Mathf.Clamp(currentLevel, 1, 5);
                if (forceLevel)
                {
                    currentLevel = forceLevelInt;
                }

                if (previousLevel != currentLevel)
                {
                    previousLevel = currentLevel;
                    CreateIngredientHolders(currentLevel);
                    StartCoroutine(AdjustIngredientGrid());
                }
            }
        }

        /// <summary>
        /// Clears the dictionary and returns grid children to the pool. It then spawns a holder for
        /// each known ingredient that the player owns or that is on the level's starting list.
        /// </summary>
        void CreateIngredientHolders(int currentLevel)
        {
            if (ingredientHolderDict == null)
            {
                ingredientHolderDict = new Dictionary<string, IngredientHolder>();
            }

            ingredientHolderDict.Clear();

            for (int i = ingredientGrid.transform.childCount - 1; i >= 0; i--)
            {
                ingredientGrid.transform.GetChild(i).GetComponent<PooledObject>().Despawn();
            }

            List<IngredientData> ingIdsStartingList = MonoSingleton<IngredientManager>.Instance.GetIngredientListForLevel(currentLevel);
            
            for (int i = ingredientGrid.transform.childCount - 1; i >= 0; i--)
            {
                PooledObject childToDelete = ingredientGrid.transform.GetChild(i).GetComponent<PooledObject>();
                if (childToDelete != null)
                {
                    childToDelete.Despawn();
                }
            }

            foreach (IngredientData ingredientData in MonoSingleton<IngredientManager>.Instance.GetIngredientList())
            {
                Debug.Log("Creating: " + ingredientData.ID);
                // This check skips any repeated ID in the ingredient list, so each ID gets one
                // holder.
                if (!ingredientHolderDict.ContainsKey(ingredientData.ID))
                {
                    if (MonoSingleton<PlayerDataManager>.Instance.GetIngredientCount(ingredientData) > 0 ||
                        ingIdsStartingList.Contains(ingredientData))
                    {
                        GameObject ingredientHolderGO = MonoSingleton<PoolManager>.Instance.SpawnAt(ingredientHolderObj, Vector3.zero, Quaternion.identity, ingredientGrid.transform, gameObject).gameObject;
                        ingredientHolderGO.GetComponent<IngredientHolder>().SetIngredientData(ingredientData);
                        // The count is set after the data so the label and alpha reflect this
                        // ingredient's inventory.
                        ingredientHolderGO.GetComponent<IngredientHolder>().Counter = MonoSingleton<PlayerDataManager>.Instance.GetIngredientCount(ingredientData);

                        ingredientHolderDict.Add(ingredientData.ID, ingredientHolderGO.GetComponent<IngredientHolder>());
                    }
                }
            }            
        }

        /// <summary>
        /// Waits until the end of the frame so the grid's RectTransform size is current before it
        /// is measured.
        /// </summary>
        IEnumerator AdjustIngredientGrid()
        {
            //Me aseguro que ya se actualizó este frame
            yield return new WaitForEndOfFrame();

            if (SceneManager.GetActiveScene().name == "Level-0")
            {
                // Level-0 uses three fixed rows instead of a width-based column count.
                ingredientGrid.constraint = GridLayoutGroup.Constraint.FixedRowCount;
                ingredientGrid.constraintCount = 3;
            }
            else
            {
                float width = ingredientGrid.GetComponent<RectTransform>().rect.width;
                width -= ingredientGrid.padding.left + ingredientGrid.padding.right;

                float height = ingredientGrid.GetComponent<RectTransform>().rect.height;
                // Columns = usable width / (cell width + spacing), truncated: width 500, padding
                // 10 + 10, cell 100 and spacing 20 give 480 / 120 = 4.
                float x = width / (ingredientGrid.cellSize.x + ingredientGrid.spacing.x);

                Debug.Log("Adjust ingredient grid 3");
                ingredientGrid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
                ingredientGrid.constraintCount = (int)x;
                Debug.Log("Adjust ingredient grid End");
            }
        }
    }
}
