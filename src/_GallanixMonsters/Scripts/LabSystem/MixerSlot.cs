/*
 * Shows one of the lab's two mixer slots. It keeps the slot's ingredient and count, shows up to
 * three stacked sprites, and adds an "xN" label from four upward. Each add or remove plays a short
 * downward punch. Clicks are forwarded to the parent LabPanel, which owns the matching panel-side
 * counts.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;

namespace Gallanix.LabSystem
{
    public class MixerSlot : MonoBehaviour, IPointerClickHandler
    {
        /// <summary>
        /// Index into LabPanel's per-slot arrays: 0 for mixerSlot1 and 1 for mixerSlot2.
        /// </summary>
        public int mixerSlotIndex;

        public Image mainImage;
        public Image secondaryImage;
        public Image tertiaryImage;

        public Text counterText;
        private int ingredientCount;

        private LabPanel labPanel;
        private IngredientData ingredientData;

        #region MONO_METHODS

        /// <summary>
        /// Hides all three images while the count is 0 and finds the parent LabPanel that receives
        /// clicks.
        /// </summary>
        private void Start()
        {
            ShowIngredientImages(ingredientCount);
            labPanel = GetComponentInParent<LabPanel>();
            counterText.text = string.Empty;
        }

        #endregion

        public IngredientData GetIngredientData()
        {
            return ingredientData;

        }

        public void AddIngredient(IngredientData newIngredientData)
        {
            // The first ingredient fixes the slot's type. Later adds only raise the count, even if
            // they pass different data.
            if (ingredientData == null)
            {
                ingredientData = newIngredientData;
            }

            ingredientCount++;

            // One image per unit up to three, with the label only from four. For example, 3 shows
            // three images and no text, while 4 shows "x4".
            if (ingredientCount >= 4)
            {
                counterText.text = string.Format("x{0}", ingredientCount);
            }
            else
            {
                counterText.text = string.Empty;
            }

            ShowIngredientImages(ingredientCount);
            SetIngredientSprites(ingredientData);
            Animate();
        }

        /// <summary>
        /// Does nothing on an empty slot. When the count reaches 0, the data is cleared so
        /// GetIngredientData returns null.
        /// </summary>
        public void RemoveIngredient(bool animate = true)
        {
            if (ingredientCount > 0)
            {
                ingredientCount--;

                if (ingredientCount >= 4)
                {
                    counterText.text = string.Format("x{0}", ingredientCount);
                }
                else
                {
                    counterText.text = string.Empty;
                }


                if (ingredientCount <= 0)
                {
                    ingredientData = null;
                }

                ShowIngredientImages(ingredientCount);

                if (animate)
                {
                    Animate();
                }
            }
        }


        /// <summary>
        /// Empties the slot in one step and clears its data. The punch plays only when the slot was
        /// not already empty.
        /// </summary>
        public void RemoveAllIngredients(bool animate = true)
        {
            if (ingredientCount > 0)
            {
                ingredientCount = 0;
                counterText.text = string.Empty;
                ingredientData = null;
                ShowIngredientImages(ingredientCount);

                if (animate)
                {
                    Animate();
                }
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            labPanel.ProcessMixerSlotClick(this);
        }


        public void Rotate(float time, bool left = true)
        {
            // Completes any running tween on this transform first, then adds 1080 degrees of local
            // rotation, negative when left is false.
            DOTween.Kill(transform, true);
            this.GetComponent<RectTransform>().DOLocalRotate(new Vector3(0, 0, left ? 360 * 3 : - 360 * 3), time, RotateMode.LocalAxisAdd);
        }

        private void Animate()
        {
            DOTween.Kill(transform, true);
            // A 20-unit downward punch lasting 0.15 s with no vibrato.
            transform.DOPunchPosition(new Vector3(0f, -20f, 0f), 0.15f, 0);
        }

        private void SetIngredientSprites(IngredientData idata)
        {
            mainImage.sprite = idata.sprite;
            secondaryImage.sprite = idata.sprite;
            tertiaryImage.sprite = idata.sprite;
        }

        private void ShowIngredientImages(int count)
        {
            mainImage.gameObject.SetActive(count >= 1);
            secondaryImage.gameObject.SetActive(count >= 2);
            tertiaryImage.gameObject.SetActive(count >= 3);
        }

    }
}
