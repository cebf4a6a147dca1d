/*
 * At Start, instantiates the persistentUIObject prefab only if no object tagged "PersinstantUI"
 * exists yet.
 */
using UnityEngine;

public class PersistentUILoader : MonoBehaviour
{

    public GameObject persistentUIObject;

    // Use this for initialization
    void Start()
    {
        var persistentUI = GameObject.FindGameObjectWithTag("PersinstantUI");

        if (persistentUI == null)
        {
            Instantiate(this.persistentUIObject);
        }
    }
}
