using TelneRen.Utils;
using UnityEngine;

/// <summary>
/// Level UI: the on-screen controls, off during battles
/// </summary>
public class UIManager : MonoSingleton<UIManager>
{
    public GameObject mobileControls;

    public void DisableMobileControls()
    {
        if (mobileControls != null)
        {
            mobileControls.SetActive(false);
        }
    }

    public void EnableMobileControls()
    {
        if (mobileControls != null)
        {
            mobileControls.SetActive(true);
        }
    }
}
