/*
 * Eases the camera toward its target every LateUpdate. It also plays out and in transitions
 * through whichever CameraTransitionBase was last selected. The offset is captured once in Start,
 * and MoveToTargetImmediate snaps straight to it. Callers select a transition by id, then yield
 * TransitionOutCoroutine and TransitionInCoroutine. Both finish at once while nothing is selected.
 */
using System.Collections;
using UnityEngine;

namespace TelneRen.Gameplay
{
    // The game's camera: follows `target`, keeping the offset it starts with, and runs the screen transition chosen by id
    // among the CameraTransitionBase components on this object and its children.
    public class GameCamera : MonoBehaviour
    {
        public Transform target;
        public float followSpeed = 5f;

        /// <summary>
        /// Stays zero if target was null at Start, in which case the camera follows onto the target
        /// itself.
        /// </summary>
        private Vector3 offset;

        public CameraTransitionBase cameraTransition { get; private set; }

        public void SetTransitionById(string id)
        {
            // The true argument includes inactive components, and the first id match wins.
            foreach (CameraTransitionBase transition in GetComponentsInChildren<CameraTransitionBase>(true))
            {
                if (transition.id == id)
                {
                    cameraTransition = transition;
                    return;
                }
            }
            // When nothing matches, the previous selection is kept.
            Debug.LogWarning("GameCamera: no transition with id " + id);
        }

        public IEnumerator TransitionOutCoroutine()
        {
            if (cameraTransition != null)
            {
                yield return cameraTransition.TransitionOut();
            }
        }

        public IEnumerator TransitionInCoroutine()
        {
            if (cameraTransition != null)
            {
                yield return cameraTransition.TransitionIn();
            }
        }

        public void MoveToTargetImmediate()
        {
            if (target != null)
            {
                transform.position = target.position + offset;
            }
        }

        private void Start()
        {
            if (target != null)
            {
                offset = transform.position - target.position;
            }
        }

        private void LateUpdate()
        {
            if (target != null)
            {
                // Each frame covers followSpeed * deltaTime of the remaining gap, e.g. 5 * 0.02 =
                // 0.1 at 50 fps. A product above 1 is clamped by Lerp, so the camera snaps.
                transform.position = Vector3.Lerp(transform.position, target.position + offset, followSpeed * Time.deltaTime);
            }
        }
    }
}
