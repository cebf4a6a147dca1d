/*
 * OnBecameVisible and OnBecameInvisible, which Unity sends when a renderer on this object enters
 * or leaves a camera's view, are re-sent by name to target.
 */
using UnityEngine;

namespace TelneRen.ComponentMessages
{
    // Hands this renderer's visibility messages on to `target`.
    public class PassRendererMessages : MonoBehaviour
    {
        public GameObject target;

        private void Pass(string message)
        {
            if (target != null)
            {
                // A null target sends nothing, and the target need not define either method.
                target.SendMessage(message, SendMessageOptions.DontRequireReceiver);
            }
        }

        private void OnBecameVisible() => Pass("OnBecameVisible");
        private void OnBecameInvisible() => Pass("OnBecameInvisible");
    }
}
