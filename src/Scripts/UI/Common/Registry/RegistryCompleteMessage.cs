/*
 * When enabled, shows either the connected or the not-connected registration message, according to
 * ConnectivityManager, and hides the other.
 */
using TelneRen.Utils;
using UnityEngine;

public class RegistryCompleteMessage : MonoBehaviour
{
    public GameObject connectedMessage;
    public GameObject notConnectedMessage;
    private void OnEnable() {
        if(ConnectivityManager.Instance.IsConnected())
        {
            connectedMessage.SetActive(true);
            notConnectedMessage.SetActive(false);
        }
        else
        {
            connectedMessage.SetActive(false);
            notConnectedMessage.SetActive(true);
        }
    }
}
