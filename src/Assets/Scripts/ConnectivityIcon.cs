/*
 * Keeps an image showing a connected or disconnected sprite, set once from ConnectivityManager's
 * current status in Start and then from its status-change event while the component is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using TelneRen.Utils;

public class ConnectivityIcon : MonoBehaviour
{
    public Image connectivityIcon;
    public Sprite connectedSprite;
    public Sprite notConnectedSprite;

    private void Start()
    {
        HandleConnectivityStatusChanged(MonoSingleton<ConnectivityManager>.Instance.IsConnected());
    }

    private void OnEnable()
    {
        // Unsubscribed again in OnDisable, so a disabled icon stops reacting and is not left
        // registered on the singleton.
        MonoSingleton<ConnectivityManager>.Instance.OnConnectivityStatusChanged += HandleConnectivityStatusChanged;
    }

    private void OnDisable()
    {
        MonoSingleton<ConnectivityManager>.Instance.OnConnectivityStatusChanged -= HandleConnectivityStatusChanged;
    }

    private void HandleConnectivityStatusChanged(bool connected)
    {
        if (connected)
        {
            connectivityIcon.sprite = connectedSprite;
        }
        else
        {
            connectivityIcon.sprite = notConnectedSprite;
        }
    }
}
