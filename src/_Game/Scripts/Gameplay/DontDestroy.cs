/*
 * Keeps its GameObject across scene loads until the scene named "Login" loads, which destroys it;
 * the sceneLoaded handler is subscribed only while the component is enabled.
 */
using UnityEngine;

using UnityEngine.SceneManagement;

public class DontDestroy : MonoBehaviour
{
    void Start()
    {
        DontDestroyOnLoad(this);
    }

    private void OnEnable()
    {
        SceneManager.sceneLoaded += HandleSceneLoaded;
    }
    private void OnDisable()
    {
        SceneManager.sceneLoaded -= HandleSceneLoaded;
    }

    private void HandleSceneLoaded(Scene scene, LoadSceneMode loadMode)
    {
        if (scene.name == "Login")
        {
            Destroy(gameObject);
        }
    }
}
