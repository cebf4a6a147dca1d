/*
 * Shows one grid cell with an ingredient's sprite and owned count. It forwards clicks and drag
 * events to the parent IngredientsPanel and plays pick-up, whoosh and drop sounds around a drag.
 * SetIngredientData supplies the sprite and the data that GetIngredientData returns to the lab
 * code.
 */
using TelneRen.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Gallanix.LabSystem
{
    public class IngredientHolder : OptimizedGameObject, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public Image mainImage;
        public Text counterLabel;        
        
        public AudioClip pickUpSFX;
        public AudioClip whooshSFX;
        public AudioClip dropSFX;

        /// <summary>
        /// Limits the whoosh to once per drag; OnEndDrag clears it for the next drag.
        /// </summary>
        private bool wooshPlayed = false;

        private int _counter;
        public int Counter
        {
            get { return _counter; }
            // Setting the count rewrites the "x{n}" label and sets the sprite to 40% alpha at zero
            // or below and full alpha otherwise; 3 shows "x3" opaque, 0 shows "x0" faded.
            set
            {
                _counter = value;
                counterLabel.text = string.Format("x{0}", _counter);

                if (_counter <= 0)
                {
                    mainImage.color = new Color(mainImage.color.r, mainImage.color.g, mainImage.color.b, 0.4f);
                }
                else
                {
                    mainImage.color = new Color(mainImage.color.r, mainImage.color.g, mainImage.color.b, 1f);
                }
            }
        }

        private IngredientData ingredientData;

        private IngredientsPanel ingredientsPanel;

        private Vector2 localPoint;
        
        void Start()
        {
            ingredientsPanel = GetComponentInParent<IngredientsPanel>();
        }

        public IngredientData GetIngredientData()
        {
            return ingredientData;
        }

        public void SetIngredientData(IngredientData newIngredientData)
        {
            ingredientData = newIngredientData;
            mainImage.sprite = ingredientData.sprite;
        }      

        public void OnPointerClick(PointerEventData eventData)
        {
            ingredientsPanel.ProcessIngredientHolderClick(this);            
        }

        /// <summary>
        /// Takes the same path as a real click, for callers that have no pointer event.
        /// </summary>
        public void OnSimulatedPointerClick()
        {
            ingredientsPanel.ProcessIngredientHolderClick(this);
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            ingredientsPanel.ProcssIngredientHolderBeginDrag(eventData, this);
            // The pick-up sound plays even when the panel ignores the drag because the count is
            // zero.
            CachedAudioSource.Play(pickUpSFX, 1f, false);
        }

        public void OnDrag(PointerEventData eventData)
        {
            ingredientsPanel.ProcssIngredientHolderDrag(eventData);
            // While the cached source is still playing, for example the pick-up clip, the whoosh
            // waits and is retried on later drag events.
            if (!wooshPlayed && !CachedAudioSource.isPlaying)
            {
                CachedAudioSource.Play(whooshSFX, 1f, false);
                wooshPlayed = true;
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            // The drop sound plays before the panel handles the drop.
            CachedAudioSource.Play(dropSFX, 1f, false);
            ingredientsPanel.ProcssIngredientHolderEndDrag(eventData, this);
            wooshPlayed = false;
        }
    }
}
