/*
 * Plays a one-shot pop and fade for a product image, then destroys it. AnimateIn drifts it upward
 * in place, while AnimateTo flies it to a destination. In both, the fade's completion triggers the
 * destroy.
 */
using Gallanix.BattleSystem;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Gallanix.LabSystem
{
    public class FlyingProduct : MonoBehaviour
    {
        private ProductData productData;

        public void AnimateIn()
        {
            transform.DOPunchScale(new Vector3(0.5f, 0.5f, 0f), 2f, 4, 1f).From();

            transform.DOMoveY(transform.position.y + 0.25f, 6f).SetEase(Ease.Linear);
            transform.GetComponent<Image>().DOFade(0f, 4f).SetDelay(2f).OnComplete(AnimateIn_Step2);
        }

        public void AnimateTo(Vector3 destination)
        {
            transform.DOPunchScale(new Vector3(0.5f, 0.5f, 0f), 1f, 4, 1f).From();

            transform.DOMoveX(destination.x, 1.5f).SetEase(Ease.InOutSine).SetDelay(0.5f);
            transform.DOMoveY(destination.y, 1.5f).SetEase(Ease.InOutSine).SetDelay(0.5f);

            // The fade starts at 1.5 s and ends at 2.0 s, exactly when the 0.5 s-delayed, 1.5 s
            // moves finish.
            transform.GetComponent<Image>().DOFade(0f, 0.5f).SetDelay(1.5f).OnComplete(AnimateIn_Step2);
        }

        private void AnimateIn_Step2()
        {
            Destroy(gameObject);
        }
    }
}
