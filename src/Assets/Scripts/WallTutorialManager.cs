/*
 * At Start, shows the mobile tutorial object on mobile platforms and the keyboard tutorial
 * otherwise, deactivating the other one.
 */
using UnityEngine;

public class WallTutorialManager : MonoBehaviour
{

    public GameObject movilTuto;
    public GameObject keyboardTuto;

    void Start()
    {
        if (Application.isMobilePlatform)
        {
            movilTuto.SetActive(true);
            keyboardTuto.SetActive(false);
        }
        else
        {
            movilTuto.SetActive(false);
            keyboardTuto.SetActive(true);
        }

    }

}
