using UnityEngine;

namespace TelneRen.Utils
{
    // Keeps the whole hierarchy this object belongs to across scene loads.
    public class DontDestroyOnLoad : MonoBehaviour
    {
        private void Start()
        {
            UnityEngine.Object.DontDestroyOnLoad(transform.root.gameObject);
        }
    }
}
