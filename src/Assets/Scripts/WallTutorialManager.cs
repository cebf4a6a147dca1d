using UnityEngine;

public class WallTutorialManager : MonoBehaviour
{

    public GameObject movilTuto;
    public GameObject keyboardTuto;

    void Start()
    {
        movilTuto.SetActive(true);
        keyboardTuto.SetActive(false);
        movilTuto.SetActive(false);
        keyboardTuto.SetActive(true);

    }

}
