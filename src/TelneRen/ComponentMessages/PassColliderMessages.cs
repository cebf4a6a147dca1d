/*
 * Each 3D collision and trigger callback arriving on this object is re-sent by name to target. It
 * carries the Collision, or the other Collider, as the argument, so a script elsewhere can handle
 * this object's physics contacts. A null target drops the message, and the target need not define
 * every method.
 */
using UnityEngine;

namespace TelneRen.ComponentMessages
{
    // Hands this object's 3D collision and trigger messages on to `target`.
    public class PassColliderMessages : MonoBehaviour
    {
        public GameObject target;

        private void Pass(string message, object argument)
        {
            if (target != null)
            {
                // Only components on target itself receive the message, not those of its children.
                target.SendMessage(message, argument, SendMessageOptions.DontRequireReceiver);
            }
        }

        private void OnCollisionEnter(Collision collision) => Pass("OnCollisionEnter", collision);
        private void OnCollisionStay(Collision collision) => Pass("OnCollisionStay", collision);
        private void OnCollisionExit(Collision collision) => Pass("OnCollisionExit", collision);
        private void OnTriggerEnter(Collider other) => Pass("OnTriggerEnter", other);
        private void OnTriggerStay(Collider other) => Pass("OnTriggerStay", other);
        private void OnTriggerExit(Collider other) => Pass("OnTriggerExit", other);
    }
}
