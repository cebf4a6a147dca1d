/*
 * Flies a collected ingredient's icon to the top bar's mixer icon, then credits the player with
 * one unit of that ingredient and returns the object to its pool. The move's completion runs
 * MoveToMixer_End, which also pulses the mixer icon.
 */
using DG.Tweening;
using TelneRen.Pooling;
using UnityEngine;
using UnityEngine.UI;

namespace Gallanix.LabSystem
{
    public class CollectedIngredient : MonoBehaviour
    {
        public Image sprite;        
        private Transform mixerIcon;

        private float animationTime = 0.5f;

        public void MoveToMixer(IngredientData ingredientData)
        {
            // The scene search runs only on this instance's first call; after that the cached
            // transform is reused.
            if (mixerIcon == null)
            {
                TopBarPanel topBarPanel = FindObjectOfType<TopBarPanel>();
                mixerIcon = topBarPanel.mixerIcon.transform;
            }

            sprite.sprite = ingredientData.sprite;
            
            Vector3 iconPos = Camera.main.WorldToScreenPoint(mixerIcon.GetComponent<RectTransform>().position);

            transform.DOMove(iconPos, animationTime + Random.Range(0.25f, 0.5f)).SetEase(Ease.InOutSine).OnComplete(() => { MoveToMixer_End(mixerIcon, ingredientData); });
            transform.DOScale(0.5f, 0.1f).SetEase(Ease.InExpo);
        }

        private void MoveToMixer_End(Transform mixerIcon, IngredientData ingredientData)
        {
            PlayerDataManager.Instance.AddIngredient(ingredientData, 1);

            // Completing the icon's running tweens first keeps quick arrivals from stacking
            // pulses; From() then scales from 1.25 back to the current size.
            DOTween.Kill(mixerIcon, true);
            mixerIcon.DOScale(1.25f, 0.5f).From();

            GetComponent<PooledObject>().Despawn();
        }
    }
}
