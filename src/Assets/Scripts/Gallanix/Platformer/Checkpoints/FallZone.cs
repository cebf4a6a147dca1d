using UnityEngine;

namespace Gallanix.PlatformSystem
{
    // A trigger under the level's gaps: the player who falls into it goes back to the last checkpoint
    // (or to the first chunk's entrance when none was touched).
    public class FallZone : MonoBehaviour
    {
        private void OnTriggerEnter(Collider other)
        {
            if (other.CompareTag("Player"))
            {
                GameObject.FindWithTag("LevelManager").GetComponent<CheckPointsManager>().LoadLastCheckPoint();
            }
        }
    }
}
