/*
 * Runs the lab's mixing screen. An ingredient leaves an ingredient holder, either by a click or by
 * a BeginDrag, Drag and EndDrag sequence, and flies into one of two mixer slots.
 * ingredientsInSlotsArr and ingredientDataArr record each slot's count and ingredient on the panel
 * side, while each MixerSlot keeps its own count and sprites. MixSlotsCoroutine takes one
 * ingredient from each slot and plays the mixing animation. It grants the recipe product, or the
 * plunger product when no recipe matches. Plungers pile up until ExchangePlungers trades
 * plungerExchangeRate of them for a random product, and ResetMixers stops a running mix and
 * refunds the ingredients still in flight.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using TelneRen.Pooling;
using TelneRen.Utils;
using Gallanix.BattleSystem;
using System.Collections;
using System.Collections.Generic;

using DG.Tweening;

namespace Gallanix.LabSystem
{
    public class LabPanel : MonoBehaviour
    {
        /// <summary>
        /// Measured in seconds: Update adds Time.deltaTime to animateTrashcanTimer, so the trashcan
        /// bounces about every 30 s while plungers can be exchanged.
        /// </summary>
        private const float animateTrashcanTime = 30;

        public IngredientsPanel ingredentPanel;
        public GameObject flyingIngredientObj;
        public GameObject flyingProductObj;
        public MixerSlot mixerSlot1;
        public MixerSlot mixerSlot2;
        public ProductData plungerProductData;
        public Transform plungerImagePos;
        public GameObject trashcanButton;
        public int plungerExchangeRate;
        public ProductPanel productPanel;
        public Trashcan trashcan;
        /// <summary>
        /// Indexed by MixerSlot.mixerSlotIndex, 0 for mixerSlot1 and 1 for mixerSlot2. A value of 0
        /// or less means the panel treats that slot as empty.
        /// </summary>
        public int[] ingredientsInSlotsArr = new int[2];
        /// <summary>
        /// Holds the ingredient last sent to each slot. A holder's ingredient can stack onto a slot
        /// only when it is the same reference as the one stored here.
        /// </summary>
        public IngredientData[] ingredientDataArr = new IngredientData[2];
        public PooledObject musicNote;
        public Transform mixLocationTransform;

        /// <summary>
        /// At most one ingredient is dragged at a time. A new click or drag first sends the current
        /// one back to its holder.
        /// </summary>
        private FlyingIngredient draggableIngredient;
        private MojiMixPanel mojiMixPanel;
        /// <summary>
        /// Stops MixSlots from starting a second MixSlotsCoroutine while one is still animating.
        /// </summary>
        private bool mixing;
        private Coroutine mixingCoroutine;
        /// <summary>
        /// Visual copies of the two ingredients being mixed. They are kept so that ResetMixers can
        /// add their holders' counters back if the mix is interrupted.
        /// </summary>
        private GameObject tempIngredient1;
        private GameObject tempIngredient2;

        private float animateTrashcanTimer;
        private Vector3 originalTrashcanPos;

        #region MONO_METHODS
        private void Awake()
        {
            mojiMixPanel = GetComponentInParent<MojiMixPanel>();

            // Cached once so that OnEnable can put the trashcan back where it started if a jump
            // tween left it displaced.
            originalTrashcanPos = trashcan.CachedRectTransform.anchoredPosition;

            // The pool has to exist before MixSlotsCoroutine spawns music notes from it.
            MonoSingleton<PoolManager>.Instance.CreatePoolForPrefab(musicNote);
        }


        private void OnEnable()
        {
            // The handler runs only while the panel is enabled; OnDisable removes it again.
            MonoSingleton<PlayerDataManager>.Instance.OnProductsUpdated += HandleProductsUpdated;
            trashcan.CachedRectTransform.anchoredPosition = originalTrashcanPos;
        }

        private void OnDisable()
        {
            MonoSingleton<PlayerDataManager>.Instance.OnProductsUpdated -= HandleProductsUpdated;
        }

        private void Update()
        {
            // The timer only advances while enough plungers are held. It is not reset when the
            // count drops, only by ExchangePlungers.
            if (MonoSingleton<PlayerDataManager>.Instance.GetProductCount(plungerProductData) >= plungerExchangeRate)
            {
                animateTrashcanTimer += Time.deltaTime;
                if (animateTrashcanTimer > animateTrashcanTime)
                {
                    // Jumps to the current anchored position with power 10, 3 jumps and 1 s
                    // duration, so the trashcan bounces in place.
                    trashcan.CachedRectTransform.DOJumpAnchorPos(trashcan.CachedRectTransform.anchoredPosition, 10, 3, 1);
                    // Subtracting instead of zeroing keeps the overshoot. For example, 30.02
                    // becomes 0.02, which keeps the interval near 30 s.
                    animateTrashcanTimer -= animateTrashcanTime;
                }
            }
        }
        #endregion

        #region INGREDIENT_HOLDER_CALLBACKS

        public void ProcessIngredientHolderClick(IngredientHolder ingredientHolder)
        {
            // Any ingredient still being dragged returns to its own holder before a new one is
            // taken.
            if (draggableIngredient != null)
            {
                draggableIngredient.MoveToIngredientHolder(draggableIngredient.IngredientHolder);
                draggableIngredient = null;
            }

            // A slot accepts the ingredient if it is empty or already holds the same ingredient.
            // When both slots accept, slot 1 wins.
            bool ingredient1slot = ingredientsInSlotsArr[0] <= 0 || ingredientDataArr[0] == ingredientHolder.GetIngredientData();
            bool ingredient2slot = ingredientsInSlotsArr[1] <= 0 || ingredientDataArr[1] == ingredientHolder.GetIngredientData();

            if(ingredient1slot || ingredient2slot)
            {
                Debug.Log("This should be pooled");
                GameObject newIngredient = Instantiate(flyingIngredientObj, transform);
                newIngredient.GetComponent<FlyingIngredient>().IngredientHolder = ingredientHolder;
                newIngredient.GetComponent<Image>().sprite = ingredientHolder.GetIngredientData().sprite;
                newIngredient.transform.position = ingredientHolder.transform.position;
                // The holder's counter drops at once. PlayerDataManager's ingredient count only
                // falls when MixSlotsCoroutine consumes the ingredient.
                ingredientHolder.Counter--;
                
                if (ingredient1slot)
                {
                    ingredientsInSlotsArr[0]++;
                    ingredientDataArr[0] = ingredientHolder.GetIngredientData();
                    newIngredient.GetComponent<FlyingIngredient>().MoveToSlot(mixerSlot1);
                }
                else
                {
                    ingredientsInSlotsArr[1]++;
                    ingredientDataArr[1] = ingredientHolder.GetIngredientData();
                    newIngredient.GetComponent<FlyingIngredient>().MoveToSlot(mixerSlot2);
                }
    
            }

        }

        /// <summary>
        /// Reused every Drag call as the out target of the screen-to-local conversion.
        /// </summary>
        private Vector2 localPoint;

        /// <summary>
        /// No slot is chosen yet. The flying ingredient follows the pointer until EndDrag hands it
        /// to ProcessDraggedIngredient, which picks the slot or sends it back.
        /// </summary>
        public void ProcssIngredientHolderBeginDrag(PointerEventData eventData, IngredientHolder ingredientHolder)
        {
            Debug.Log("Drag started");
            if (draggableIngredient != null)
            {
                draggableIngredient.MoveToIngredientHolder(draggableIngredient.IngredientHolder);
                draggableIngredient = null;
            }

            Debug.Log("This should be pooled");
            GameObject newIngredient = Instantiate(flyingIngredientObj, transform);
            newIngredient.GetComponent<Image>().sprite = ingredientHolder.GetIngredientData().sprite;
            newIngredient.transform.position = ingredientHolder.transform.position;
            ingredientHolder.Counter--;
            draggableIngredient = newIngredient.GetComponent<FlyingIngredient>();
            draggableIngredient.IngredientHolder = ingredientHolder;
        }
        
        public void ProcssIngredientHolderDrag(PointerEventData eventData)
        {
            if(draggableIngredient == null)
            {
                return;
            }

            Debug.Log("Dragging");

            // Converts the pointer's screen position into mojiMixPanel's local space using
            // Camera.main, then places the dragged copy at that point.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(mojiMixPanel.CachedRectTransform, eventData.position, Camera.main, out localPoint);
            draggableIngredient.GetComponent<RectTransform>().anchoredPosition = localPoint;

            Debug.Log(localPoint);
        }
        
        /// <summary>
        /// The event data and holder are not used. The dragged ingredient already stores its
        /// holder, and ProcessDraggedIngredient reads it from there.
        /// </summary>
        public void ProcssIngredientHolderEndDrag(PointerEventData eventData, IngredientHolder ingredientHolder)
        {
            if(draggableIngredient == null)
            {
                return;
            }

            ProcessDraggedIngredient();
        }
        #endregion

        #region MIXERsLOT_CALLBACKS
        /// <summary>
        /// Takes one ingredient out of a clicked slot. The panel count drops, a flying copy heads
        /// to the holder found by the slot's ingredient ID, and the slot removes one image. Nothing
        /// happens when the slot has no data or the panel count is 0.
        /// </summary>
        public void ProcessMixerSlotClick(MixerSlot mixerSlot)
        {
            if (mixerSlot.GetIngredientData() != null)
            {
                var slotIndex = mixerSlot.mixerSlotIndex;
                if (ingredientsInSlotsArr[slotIndex] > 0)
                {
                    ingredientsInSlotsArr[slotIndex]--;

                    Debug.Log("This should be pooled");
                    GameObject newIngredient = Instantiate(flyingIngredientObj, transform);
                    newIngredient.transform.position = mixerSlot.transform.position;
                    newIngredient.GetComponent<Image>().sprite = mixerSlot.GetIngredientData().sprite;
                    newIngredient.GetComponent<FlyingIngredient>().MoveToIngredientHolder(ingredentPanel.GetIngredientHolderForID(mixerSlot.GetIngredientData().ID));
                    mixerSlot.RemoveIngredient();
                }
            }
        }
        #endregion

        /// <summary>
        /// Entry point for the mix button. The call is ignored while a mix is animating.
        /// </summary>
        public void MixSlots()
        {

            if (!mixing)
            {
                mixingCoroutine = StartCoroutine(MixSlotsCoroutine());
            }
        }

        //Called when mixing via UI
        private IEnumerator MixSlotsCoroutine()
        {
            // mixing is cleared on every exit path below. ResetMixers also clears it when it stops
            // the coroutine from outside.
            mixing = true;

            // A mix needs at least one ingredient counted in each slot. Otherwise the coroutine
            // only clears the mixing flag.
            if (ingredientsInSlotsArr[0] > 0 && ingredientsInSlotsArr[1] > 0)
            {
                // The panel counts and the slots' own data can disagree. If either slot has no
                // data, the mix is abandoned before anything is consumed.
                if(mixerSlot1.GetIngredientData() == null || mixerSlot2.GetIngredientData() == null)
                {
                    mixing = false;
                    yield break;
                }

                ingredientsInSlotsArr[0]--;
                ingredientsInSlotsArr[1]--;

                // Any pair without a recipe produces the plunger product.
                ProductData newProduct = plungerProductData;

                if (MonoSingleton<RecipeManager>.Instance.ContainsCombination(mixerSlot1.GetIngredientData(), mixerSlot2.GetIngredientData()))
                {
                    newProduct = MonoSingleton<RecipeManager>.Instance.GetCombnationProduct(mixerSlot1.GetIngredientData(), mixerSlot2.GetIngredientData());
                }

                MonoSingleton<PlayerDataManager>.Instance.AddProduct(newProduct, 1);

                // IDs are split on '_' and the second piece is parsed as an int, so "x_12" gives
                // 12. An ID with no underscore throws IndexOutOfRangeException, and a non-numeric
                // piece throws FormatException.
                var ingredient1Id = int.Parse(mixerSlot1.GetIngredientData().ID.Split('_')[1]);
                var ingredient2Id = int.Parse(mixerSlot2.GetIngredientData().ID.Split('_')[1]);
                var productId = int.Parse(newProduct.ID.Split('_')[1]);
                MonoSingleton<SaveStateManager>.Instance.AddPendingCombination(ingredient1Id, ingredient2Id, productId);

                var mixLocation = mixLocationTransform.position;

                // Each copy is parented to its slot so it spins along with Rotate. It carries its
                // holder so ResetMixers can refund it.
                tempIngredient1 = Instantiate(flyingIngredientObj, transform);
                tempIngredient1.transform.position = mixerSlot1.transform.position;
                tempIngredient1.GetComponent<Image>().sprite = mixerSlot1.GetIngredientData().sprite;
                tempIngredient1.GetComponent<FlyingIngredient>().IngredientHolder = ingredentPanel.GetIngredientHolderForID(mixerSlot1.GetIngredientData().ID);
                tempIngredient1.transform.SetParent(mixerSlot1.transform);

                tempIngredient2 = Instantiate(flyingIngredientObj, transform);
                tempIngredient2.transform.position = mixerSlot2.transform.position;
                tempIngredient2.GetComponent<Image>().sprite = mixerSlot2.GetIngredientData().sprite;
                tempIngredient2.GetComponent<FlyingIngredient>().IngredientHolder = ingredentPanel.GetIngredientHolderForID(mixerSlot2.GetIngredientData().ID);
                tempIngredient2.transform.SetParent(mixerSlot2.transform);


                // Each slot's data is read before RemoveIngredient, because RemoveIngredient sets
                // the data to null when the slot's count reaches 0.
                MonoSingleton<PlayerDataManager>.Instance.RemoveIngredient(mixerSlot1.GetIngredientData(), 1);
                mixerSlot1.RemoveIngredient();

                MonoSingleton<PlayerDataManager>.Instance.RemoveIngredient(mixerSlot2.GetIngredientData(), 1);
                mixerSlot2.RemoveIngredient();



                // The slots turn in opposite directions, three full turns each over 1.5 s.
                mixerSlot1.Rotate(1.5f);
                mixerSlot2.Rotate(1.5f, false);

                // Timeline: 0.5 s of spinning, then 0.5 s of flight to mixLocation, then the
                // product appears at about 1 s.
                yield return new WaitForSeconds(0.5f);
                tempIngredient1.GetComponent<FlyingIngredient>().MoveToMix(mixLocation, 0.5f);
                tempIngredient2.GetComponent<FlyingIngredient>().MoveToMix(mixLocation, 0.5f);

                yield return new WaitForSeconds(0.5f);

                GameObject newProductObj = Instantiate(flyingProductObj, transform);
                newProductObj.transform.position = mixLocation;
                newProductObj.GetComponent<Image>().sprite = newProduct.sprite;

                //Spawn music notes
                for(int i=0; i<8; ++i)
                {
                    // Eight notes come from the pool. Each is reparented under the panel with its
                    // scale reset before it animates outward.
                    var mnote = MonoSingleton<PoolManager>.Instance.Spawn(musicNote, gameObject);
                    mnote.transform.SetParent(transform);
                    mnote.transform.position = mixLocation;
                    mnote.transform.localScale = Vector3.one;
                    mnote.GetComponent<MusicalNote>().Animate();
                }

                // A plunger flies to the trashcan button, the lid opens after 1 s and closes 1 s
                // later. Any other product flies to just above the product panel. Either way,
                // mixing stays true about 3 s in total.
                if(newProduct == plungerProductData)
                {
                    newProductObj.GetComponent<FlyingProduct>().AnimateTo(trashcanButton.transform.position);
                    yield return new WaitForSeconds(1);
                    trashcan.OpenLid();
                    yield return new WaitForSeconds(1);
                    trashcan.CloseLid();
                }
                else
                {
                    newProductObj.GetComponent<FlyingProduct>().AnimateTo(productPanel.transform.position + Vector3.up * 0.25f);
                    yield return new WaitForSeconds(2);
                }
            }

            mixing = false;

        }
        
        /// <summary>
        /// Shows the exchange button only while the held plunger count is at least
        /// plungerExchangeRate. HandleProductsUpdated calls this on every product change.
        /// </summary>
        public void UpdateTrashcanButton()
        {
            if (MonoSingleton<PlayerDataManager>.Instance.GetProductCount(plungerProductData) >= plungerExchangeRate)
            {
                trashcanButton.SetActive(true);
            }
            else
            {
                trashcanButton.SetActive(false);
            }
        }

        /// <summary>
        /// The plungers are removed before the animation starts. Resetting the timer restarts the
        /// 30 s countdown to the next trashcan bounce.
        /// </summary>
        public void ExchangePlungers()
        {
            if (MonoSingleton<PlayerDataManager>.Instance.GetProductCount(plungerProductData) >= plungerExchangeRate)
            {
                MonoSingleton<PlayerDataManager>.Instance.RemoveProduct(plungerProductData, plungerExchangeRate);
                StartCoroutine(ExchangePlungersCoroutine());

                animateTrashcanTimer = 0;
            }
        }


        private IEnumerator ExchangePlungersCoroutine()
        {
            trashcan.OpenLid();

            // The point 0.4 world units above the trashcan, where the plunger copies converge and
            // the new product appears.
            Vector3 mixLocation = trashcan.transform.position + new Vector3(0, 0.4f, 0);

            ProductData newProduct = MonoSingleton<ProductManager>.Instance.GetRandomProduct();

            // The loop keeps the first draw that is not infinite in the level or whose category is
            // CRY or PARALYZE; otherwise it rerolls. After 10 rejections, the eleventh draw is
            // kept without being checked. The 'as' casts assume every draw is a PlayerProductData.
            for (int i = 0; i < 10; ++i)
            {
                if (!MonoSingleton<ProductManager>.Instance.IsProductInfiniteInLevel(newProduct))
                    break;
                if ((newProduct as PlayerProductData).category == PlayerProductData.Category.CRY ||
                    (newProduct as PlayerProductData).category == PlayerProductData.Category.PARALYZE)
                    break;
                newProduct = MonoSingleton<ProductManager>.Instance.GetRandomProduct();

                //yield each try so Unity doesn't lock up if no valid product is available
                yield return null;
            }

            // The product is granted before any of the animation plays.
            MonoSingleton<PlayerDataManager>.Instance.AddProduct(newProduct, 1);
            yield return new WaitForSeconds(0.25f);
            
            Debug.Log("This should be pooled");
            // Purely visual: plungerExchangeRate plunger sprites burst from plungerImagePos toward
            // the trashcan.
            for (int i=0; i<plungerExchangeRate; ++i)
            {
                GameObject newIngredient = Instantiate(flyingIngredientObj, transform);
                newIngredient.transform.position = plungerImagePos.position;
                newIngredient.GetComponent<Image>().sprite = plungerProductData.sprite;
                newIngredient.GetComponent<FlyingIngredient>().ExplodeMoveToMix(mixLocation, 0.4f, 0.5f);
            }


            // The lid closes right after the burst is launched. The product appears 0.9 s later
            // and flies to the product panel.
            trashcan.CloseLid();
            yield return new WaitForSeconds(0.9f);

            GameObject newProductObj = Instantiate(flyingProductObj, transform);
            newProductObj.transform.position = mixLocation;
            newProductObj.GetComponent<Image>().sprite = newProduct.sprite;
            newProductObj.GetComponent<FlyingProduct>().AnimateTo(productPanel.transform.position + Vector3.up * 0.25f);

        }

        /// <summary>
        /// With animate false, each slot's count goes straight back onto its holder's counter
        /// instead of flying copies back.
        /// </summary>
        public void ClearMixerSlots(bool animate = true)
        {
            ClearMixerSlot(mixerSlot1, animate);
            ClearMixerSlot(mixerSlot2, animate);
        }

        /// <summary>
        /// Aborts any mix in progress. Both in-flight copies are refunded to their holders, and
        /// both slots and both panel counts end at zero.
        /// </summary>
        public void ResetMixers()
        {
            mixing = false;

            if (mixingCoroutine != null)
            {
                StopCoroutine(mixingCoroutine);
            }

            mixerSlot1.RemoveIngredient(false);
            mixerSlot2.RemoveIngredient(false);

            // Unity's overloaded null check also treats a destroyed object as null, so a copy that
            // has already been destroyed is skipped.
            if (tempIngredient1 != null)
            {
                var flingredient1 = tempIngredient1.GetComponent<FlyingIngredient>();
                ingredentPanel.GetIngredientHolderForID(flingredient1.IngredientHolder.GetIngredientData().ID).Counter += 1;
                flingredient1.DestroyImmediate();
            }

            if (tempIngredient2 != null)
            {
                var flingredient2 = tempIngredient2.GetComponent<FlyingIngredient>();
                ingredentPanel.GetIngredientHolderForID(flingredient2.IngredientHolder.GetIngredientData().ID).Counter += 1;
                flingredient2.DestroyImmediate();
            }
            
            mixerSlot1.RemoveAllIngredients(false);
            mixerSlot2.RemoveAllIngredients(false);
            ingredientsInSlotsArr[0] = 0;
            ingredientsInSlotsArr[1] = 0;
        }

        /// <summary>
        /// Returns every ingredient in a slot to its holder, doing nothing when the panel count is
        /// 0 or the slot has no data.
        /// </summary>
        private void ClearMixerSlot(MixerSlot mixerSlot, bool animate = true)
        {
            var slotIndex = mixerSlot.mixerSlotIndex;
            if (ingredientsInSlotsArr[slotIndex] > 0)
            {
                var count = ingredientsInSlotsArr[slotIndex];
                if (mixerSlot.GetIngredientData() != null)
                {
                    if (!animate)
                    {
                        // This should only be called to reset the lab panel, removing ingredients won't matter
                        ingredentPanel.GetIngredientHolderForID(mixerSlot.GetIngredientData().ID).Counter += ingredientsInSlotsArr[slotIndex];
                    }
                    else
                    {
                        // The count is not changed inside the loop, so every copy takes the same
                        // branch. For example, with 3 in the slot, three copies use
                        // ExplodeAndMoveToHolder; with 1, a single copy uses
                        // MoveToIngredientHolder.
                        for (int i = 0; i < count; i++)
                        {
                            Debug.Log("This should be pooled");
                            GameObject newIngredient = Instantiate(flyingIngredientObj, transform);
                            newIngredient.transform.position = mixerSlot.transform.position;
                            newIngredient.GetComponent<Image>().sprite = mixerSlot.GetIngredientData().sprite;
                            if (ingredientsInSlotsArr[slotIndex] > 1)
                            {
                                newIngredient.GetComponent<FlyingIngredient>().ExplodeAndMoveToHolder(ingredentPanel.GetIngredientHolderForID(mixerSlot.GetIngredientData().ID));
                            }
                            else
                            {
                                newIngredient.GetComponent<FlyingIngredient>().MoveToIngredientHolder(ingredentPanel.GetIngredientHolderForID(mixerSlot.GetIngredientData().ID));
                            }
                        }
                    }

                    ingredientsInSlotsArr[slotIndex] = 0;
                    mixerSlot.RemoveAllIngredients(animate);
                }
            }
        }

        /// <summary>
        /// The dictionary is not read; any product change simply re-checks the trashcan button.
        /// </summary>
        private void HandleProductsUpdated(Dictionary<ProductData, int> productDict)
        {
            UpdateTrashcanButton();
        }

        /// <summary>
        /// Uses the same rule as a click (empty or same ingredient, slot 1 first), but only once
        /// the ingredient is dropped. If neither slot accepts it, the ingredient returns to its
        /// holder.
        /// </summary>
        private void ProcessDraggedIngredient()
        {
            bool ingredient1slot = ingredientsInSlotsArr[0] <= 0 || ingredientDataArr[0] == draggableIngredient.IngredientHolder.GetIngredientData();
            bool ingredient2slot = ingredientsInSlotsArr[1] <= 0 || ingredientDataArr[1] == draggableIngredient.IngredientHolder.GetIngredientData();

            if (ingredient1slot)
            {
                ingredientsInSlotsArr[0]++;
                ingredientDataArr[0] = draggableIngredient.IngredientHolder.GetIngredientData();
                draggableIngredient.MoveToSlot_Step2(mixerSlot1);
            }
            else if (ingredient2slot)
            {
                ingredientsInSlotsArr[1]++;
                ingredientDataArr[1] = draggableIngredient.IngredientHolder.GetIngredientData();
                draggableIngredient.MoveToSlot_Step2(mixerSlot2);
            }
            else
            {
                draggableIngredient.MoveToIngredientHolder(draggableIngredient.IngredientHolder);
            }

            // Cleared so that the next click or drag does not send this ingredient back again.
            draggableIngredient = null;
        }
    }
}
