/*
 * Each 2D collision and trigger callback arriving on this object is re-sent by name to target. It
 * carries the Collision2D, or the other Collider2D, as the argument, so a script elsewhere can
 * react to this object's colliders. DontRequireReceiver lets the target lack any of these methods,
 * and a null target drops the message.
 */
using UnityEngine;

namespace TelneRen.ComponentMessages
{
    // Hands this object's 2D collision and trigger messages on to `target`.
    public class PassCollider2DMessages : MonoBehaviour
    {
        public GameObject target;

        private void Pass(string message, object argument)
        {
            if (target != null)
            {
                // SendMessage calls the matching method on every MonoBehaviour of target itself,
                // not of its children.
                target.SendMessage(message, argument, SendMessageOptions.DontRequireReceiver);
            }
        }

        private void OnCollisionEnter2D(Collision2D collision) => Pass("OnCollisionEnter2D", collision);
        private void OnCollisionStay2D(Collision2D collision) => Pass("OnCollisionStay2D", collision);
        private void OnCollisionExit2D(Collision2D collision) => Pass("OnCollisionExit2D", collision);
        private void OnTriggerEnter2D(Collider2D other) => Pass("OnTriggerEnter2D", other);
        private void OnTriggerStay2D(Collider2D other) => Pass("OnTriggerStay2D", other);
        private void OnTriggerExit2D(Collider2D other) => Pass("OnTriggerExit2D", other);
    }
}
