/*
 * Each camera callback this object receives is re-sent by name with SendMessage to target, so a
 * script on another object can react to this camera's rendering.
 */
using UnityEngine;

namespace TelneRen.ComponentMessages
{
    // Hands this camera's render messages on to `target`.
    public class PassCameraMessages : MonoBehaviour
    {
        public GameObject target;

        private void Pass(string message)
        {
            // A null target drops the message, and DontRequireReceiver allows a target without the
            // method.
            if (target != null)
            {
                target.SendMessage(message, SendMessageOptions.DontRequireReceiver);
            }
        }

        private void OnPreCull() => Pass("OnPreCull");
        private void OnPreRender() => Pass("OnPreRender");
        private void OnPostRender() => Pass("OnPostRender");
    }
}
