/*
 * Shows one product as a clickable icon. SetValues puts the product's sprite and optional numeric
 * value on the image and text. While interactable, the icon grows to 1.5 scale on hover and raises
 * OnClick with the product when clicked.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Gallanix.BattleSystem
{
    public class Emoji : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private Image image;
        [SerializeField] private Text text;
        [SerializeField] private bool interactable = false;

        public ProductData productData;

        public OnClickEvent OnClick;
        public bool showNumericValue;

        /// <summary>
        /// A non-generic subclass, so the event type can be serialized and shown in the Unity
        /// inspector.
        /// </summary>
        public class OnClickEvent : UnityEvent<ProductData>
        {

        }

        /// <summary>
        /// Creates the event when none was assigned, so code can add listeners to OnClick without
        /// any inspector setup.
        /// </summary>
        void Awake()
        {
            if (OnClick == null)
                OnClick = new OnClickEvent();
        }

        public void SetValues(ProductData productData)
        {
            this.productData = productData;
            if (productData.sprite != null)
            {
                image.sprite = productData.sprite;
                image.color = Color.white;
                if (showNumericValue)
                {
                    text.enabled = true;
                    text.text = productData.GetValue().ToString();
                } else
                {
                    text.enabled = false;
                }
            }
            else
            {
                // Without a sprite, the icon turns yellow and always shows the value, ignoring
                // showNumericValue.
                image.color = Color.yellow;
                text.enabled = true;
                text.text = productData.GetValue().ToString();
            }
        }

        public void SetInteractable(bool interactable)
        {
            this.interactable = interactable;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (interactable && OnClick != null)
                OnClick.Invoke(productData);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (interactable)
                image.transform.localScale = Vector3.one * 1.5f;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (interactable)
                image.transform.localScale = Vector3.one;
        }
    }
}
