using System.Collections;
using UnityEngine;

namespace TelneRen.Gameplay
{
    // A full-screen camera transition chosen by `id`. Nothing is drawn here: the transition drives its
    // material's "_Cutoff" (0 = clear, 1 = covered) over its durations, and callers wait on the coroutines.
    public class CameraTransitionBase : MonoBehaviour
    {
        public string id;
        public Material transitionMaterial;
        public float transitionInDuration = 0.5f;
        public float transitionOutDuration = 0.5f;

        public virtual IEnumerator TransitionIn()
        {
            yield return Cutoff(1f, 0f, transitionInDuration);
        }

        public virtual IEnumerator TransitionOut()
        {
            yield return Cutoff(0f, 1f, transitionOutDuration);
        }

        private IEnumerator Cutoff(float from, float to, float duration)
        {
            for (float t = 0f; t < duration; t += Time.unscaledDeltaTime)
            {
                SetCutoff(Mathf.Lerp(from, to, t / duration));
                yield return null;
            }
            SetCutoff(to);
        }

        private void SetCutoff(float value)
        {
            if (transitionMaterial != null)
            {
                transitionMaterial.SetFloat("_Cutoff", value);
            }
        }
    }
}
