using UnityEngine;

namespace Gallanix.PlatformSystem
{
    // A cup the player jumps into: its trigger (tag "Cup") carries the player to destination;
    // tagged "LevelCup" it loads the level levelToLoad, or the main menu when it is negative.
    public class CupTransporter : MonoBehaviour
    {
        public Transform destination;

        public int levelToLoad = -1;
    }
}
