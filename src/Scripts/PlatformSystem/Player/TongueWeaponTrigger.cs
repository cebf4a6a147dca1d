/*
 * Passes objects tagged Enemy or IngredientBubble that enter or leave this object's trigger
 * collider to the TongueWeapon on this object or a parent, adding or removing them as targets;
 * other tags are ignored.
 */
using UnityEngine;

namespace Gallanix.PlatformSystem
{
    public class TongueWeaponTrigger : MonoBehaviour
    {
        private TongueWeapon _weaponRef;

        // Start is called before the first frame update
        void Start()
        {
            // Looked up once; the trigger handlers call it without a null check.
            _weaponRef = gameObject.GetComponentInParent<TongueWeapon>();
        }

        private void OnTriggerEnter(Collider other)
        {
            if (other.CompareTag("Enemy"))
            {
                _weaponRef.AddTarget(other.gameObject);
            }
            else if (other.CompareTag("IngredientBubble"))
            {
                _weaponRef.AddTarget(other.gameObject);
            }
        }

        /// <summary>
        /// Leaving the trigger drops the object from the weapon's candidates.
        /// </summary>
        private void OnTriggerExit(Collider other)
        {
            if (other.CompareTag("Enemy"))
            {
                _weaponRef.RemoveTarget(other.gameObject);
            }
            else if (other.CompareTag("IngredientBubble"))
            {
                _weaponRef.RemoveTarget(other.gameObject);
            }
        }
    }
}
