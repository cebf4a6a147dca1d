/*
 * Swings the object back and forth about Z between -maxAngle and +maxAngle with a randomized angle
 * and duration, looping until StopRotation kills the tween and zeroes the rotation.
 */
using UnityEngine;
using DG.Tweening;

namespace Gallanix.PlatformSystem
{
    public class IngredientRotation : MonoBehaviour
    {
        [Range(0, 180)]
        public float angleMin;
        [Range(0, 180)]
        public float angleMax;

        public float rotationDurationMin;
        public float rotationDurationMax;

        float maxAngle;

        float rotationDuration;
        void Start()
        {
            StartRotation();
        }

        public void StartRotation()
        {
            maxAngle = Random.Range(angleMin, angleMax);
            rotationDuration = Random.Range(rotationDurationMin, rotationDurationMax);
            transform.eulerAngles = new Vector3(0, 0, -maxAngle);
            // Adds twice maxAngle over the duration, then yoyos back indefinitely; with maxAngle
            // 30 it swings from -30 to 30 and back.
            transform.DORotate(new Vector3(0, 0, maxAngle * 2), rotationDuration, RotateMode.WorldAxisAdd).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo);
        }

        public void StopRotation()
        {
            // Kills the tweens targeting this transform without completing them, so the rotation
            // is then reset directly.
            DOTween.Kill(transform, false);
            transform.eulerAngles = Vector3.zero;
        }
    }

}
