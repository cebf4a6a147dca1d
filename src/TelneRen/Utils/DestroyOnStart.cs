/*
 * Removes its whole game object as soon as that object starts.
 */
using UnityEngine;

namespace TelneRen.Utils
{
    public class DestroyOnStart : MonoBehaviour
    {
        private void Start()
        {
            Destroy(gameObject);
        }
    }
}
