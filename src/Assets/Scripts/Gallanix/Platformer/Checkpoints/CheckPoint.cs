/*
 * Records this checkpoint as the scene's last one: when a collider tagged Player enters its
 * trigger, its id goes to the CheckPointsManager on the object tagged LevelManager.
 */
using UnityEngine;

namespace Gallanix.PlatformSystem
{
    public class CheckPoint : MonoBehaviour
    {
        public int id;

        void Start()
        {

        }

        private void OnTriggerEnter(Collider other)
        {
            if (other.tag == "Player")
            {
                GameObject.FindWithTag("LevelManager").GetComponent<CheckPointsManager>().SaveCheckPoint(id);
            }
        }

        private void OnTriggerExit(Collider other)
        {
        }
    }
}
