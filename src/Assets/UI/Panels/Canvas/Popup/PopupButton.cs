/*
 * Holds one action and invokes it through ExecuteClickAction.
 */
using TelneRen.Extensions;
using UnityEngine;

public class PopupButton : MonoBehaviour
{
    public System.Action OnClickAction;

    public void ExecuteClickAction()
    {
        OnClickAction.SafeInvoke();
    }
}
