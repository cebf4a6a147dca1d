/*
 * Loads the Level-1 scene through the loading manager when a Player-tagged collider enters this
 * trigger.
 */
using UnityEngine;

using TelneRen.Utils;
using UnityEngine.SceneManagement;

public class TutorialEnd : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        if(other.CompareTag("Player"))
        {
            MonoSingleton<LoadingManager>.Instance.LoadLevel("Level-1");
        }
    }
}
