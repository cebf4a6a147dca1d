/*
 * Forwards each trigger entry by a collider tagged Player to the linked LevelEndDoor, which
 * decides whether to open.
 */
using UnityEngine;

namespace Gallanix.BattleSystem
{
    public class LevelEndDoorTriggerr : MonoBehaviour
    {

        [SerializeField] private LevelEndDoor _levelEndDoor;
        private void OnTriggerEnter(Collider other)
        {
            if (other.CompareTag("Player"))
            {
                _levelEndDoor.CheckIfDoorCanOpen();
            }
        }
    }

}
