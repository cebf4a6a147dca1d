/*
 * Sends alert and dialogue requests to one popup panel, which is built from a prefab the first
 * time it is needed and then reused.
 */
using TelneRen.Utils;
using UnityEngine;
using System;

public class PopupManager : MonoSingleton<PopupManager>
{
    private PopupPanel popupPanel;
    private PopupPanel PopupPanel
    {
        get {
            // On first access, instantiate the PopupScreen prefab, parent it to this object, and
            // cache the PopupPanel found in its children.
            if (popupPanel == null){
                GameObject screen = Instantiate(Resources.Load<GameObject>("UI/PopupScreen"));
                screen.transform.SetParent(transform);
                popupPanel = screen.GetComponentInChildren<PopupPanel>();
            }
            return popupPanel;
        }
    }

    public override void Init()
    {
        base.Init();
        DontDestroyOnLoad(gameObject);
    }

    public bool showTestAlert;
    private void Update() {
        if(showTestAlert){
            // Clear the flag before showing so each time it is set yields exactly one alert.
            showTestAlert = false;
            ShowAlert("Prueba askf djsakfldsañjkfakflsñ");
        }
    }

    public void ShowAlert(string text){
        PopupPanel.ShowAlert(text);
    }

    /// <summary>
    /// Both callbacks are optional and passed unchanged to the panel.
    /// </summary>
    public void ShowDialogue(string text, Action OnSuccessAction = null, Action OnFailAction = null){
        PopupPanel.ShowDialogue(text, OnSuccessAction, OnFailAction);
    }
}
