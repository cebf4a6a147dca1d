/*
 * Hides the PanelBase on the same object once _hideTime seconds, 0.5 by default, have passed after
 * Start.
 */
using TelneRen.UI;
using UnityEngine;

public class HidePanelByTime : MonoBehaviour
{
    [SerializeField]
    private float _hideTime = 0.5f;

    private PanelBase _panelBase;

    private void Start()
    {
        _panelBase = gameObject.GetComponent<PanelBase>();
        // Invoke finds the method by its name string, so renaming HidePanel breaks this call.
        Invoke("HidePanel", _hideTime);
    }

    private void HidePanel()
    {
        if (_panelBase != null)
            _panelBase.Hide();
    }
}
