/*
 * Raises OnCollect with the collecting Player in three cases: a Player's collider enters the
 * trigger, a Tongue-tagged collider enters (the Player is taken from its parents), or a Player
 * body collides with it. Coin and DrawingCollectible listen to this event.
 */
using System;
using UnityEngine;
using TelneRen.Extensions;
using TelneRen.Utils;

namespace Gallanix.PlatformSystem
{
    [RequireComponent(typeof(Collider))]
    public class Collectible : OptimizedGameObject
    {
        public Action<Player> OnCollect;

        private void OnTriggerEnter(Collider other)
        {
            if (other.GetComponent<Player>() != null)
            {
                OnCollect.SafeInvoke(other.GetComponent<Player>());
            }
            else if (other.CompareTag("Tongue"))
            {
                // Passes null if the Tongue has no Player above it; the listeners check for this.
                OnCollect.SafeInvoke(other.GetComponentInParent<Player>());
            }
        }

        private void OnCollisionEnter(Collision collision)
        {
            if (collision.gameObject.GetComponent<Player>() != null)
            {
                OnCollect.SafeInvoke(collision.gameObject.GetComponent<Player>());
            }
        }
    }
}
