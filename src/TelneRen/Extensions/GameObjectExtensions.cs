/*
 * SetLayerRecursive puts an object and its whole hierarchy on a named layer.
 * IgnoreCollisionsWithTag turns off 3D physics contacts between this object's colliders and those
 * under every object with a given tag.
 */
using UnityEngine;

namespace TelneRen.Extensions
{
    public static class GameObjectExtensions
    {
        public static void SetLayerRecursive(this GameObject gameObject, string layerName)
        {
            // The layer name is looked up once and the number is passed down the recursion.
            SetLayer(gameObject.transform, LayerMask.NameToLayer(layerName));
        }

        /// <summary>
        /// Depth first over every child, inactive ones included, since Transform lists all
        /// children.
        /// </summary>
        private static void SetLayer(Transform target, int layer)
        {
            target.gameObject.layer = layer;
            for (int i = 0; i < target.childCount; i++)
            {
                SetLayer(target.GetChild(i), layer);
            }
        }

        // Stops collisions between this object's colliders and those of every object tagged `tag`.
        public static void IgnoreCollisionsWithTag(this GameObject gameObject, string tag)
        {
            // GetComponentsInChildren without arguments skips inactive colliders.
            // FindGameObjectsWithTag finds only active objects, so objects tagged or activated
            // later stay unaffected.
            Collider[] own = gameObject.GetComponentsInChildren<Collider>();
            foreach (GameObject other in GameObject.FindGameObjectsWithTag(tag))
            {
                foreach (Collider otherCollider in other.GetComponentsInChildren<Collider>())
                {
                    foreach (Collider collider in own)
                    {
                        // Every pair is handled: 3 own colliders against 4 tagged ones make 12
                        // calls. Only 3D Collider pairs are affected, not 2D ones.
                        Physics.IgnoreCollision(collider, otherCollider);
                    }
                }
            }
        }
    }
}
