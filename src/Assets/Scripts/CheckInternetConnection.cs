/*
 * Shows this panel when the device loses network reachability and hides it when reachability
 * returns, acting only on changes by comparing Unity's reachability each frame with a stored flag.
 */
using TelneRen.UI;
using UnityEngine;

public class CheckInternetConnection : PanelBase
{
    private bool _connected;

    private void Start()
    {
        Invoke("LateStart", 0.2f);
    }

    private void LateStart()
    {
        // Seeds the flag opposite to the current state, so the next Update sees a change and calls
        // Show when offline or Hide when online.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            _connected = true;
            return;
        }
        else
        {
            _connected = false;
        }
    }

    private void Update()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            if (_connected)
            {
                _connected = false;

                Show();
            }
        }
        else
        {
            if (!_connected)
            {
                _connected = true;

                Hide();
            }
        }
    }

    protected override void Init()
    {
        base.Init();
    }
}
