using UnityEngine;
using TelneRen.Utils;
using DG.Tweening;

namespace Gallanix.LabSystem
{
    // Trash can of the lab: swallows failed mixes (plungers) and gives a product for them
    public class Trashcan : OptimizedGameObject
    {
        private const float lidTime = 0.25f;

        public RectTransform lid;
        public float openLidAngle = 45;

        public void OpenLid()
        {
            // Killing tweens on lid first stops an open and a close from running together when
            // they are called in quick succession.
            DOTween.Kill(lid);
            lid.DOLocalRotate(new Vector3(0, 0, openLidAngle), lidTime).SetEase(Ease.OutExpo);
        }

        public void CloseLid()
        {
            DOTween.Kill(lid);
            lid.DOLocalRotate(Vector3.zero, lidTime).SetEase(Ease.OutExpo);
        }
    }
}
