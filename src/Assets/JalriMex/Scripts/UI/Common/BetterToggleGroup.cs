/*
 * Extends Unity's ToggleGroup so that the Toggle components on its direct children are gathered
 * into `toggles`, and every change to any of them raises one `OnChange` event carrying the group's
 * current active toggle. `MyStart` must run before anything reads `toggles`, because the list
 * stays null until then.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using System.Linq;
using UnityEngine;

public class BetterToggleGroup : ToggleGroup
{
    public List<Toggle> toggles;

    public void MyStart()
    {
        toggles = new List<Toggle>();
        foreach (Transform t in transform)
        {
            Toggle toggle = t.gameObject.GetComponent<Toggle>();
            if (toggle != null)
            {
                toggles.Add(toggle);
                // The listener ignores the bool it receives and re-reads `Active()`. A single
                // switch between two toggles changes both of them, so `OnChange` can be raised
                // more than once.
                toggle.onValueChanged.AddListener(isSelected =>
                {
                    var activeToggle = Active();
                    DoOnChange(activeToggle);
                });
            }
        }
    }

    public Toggle Active()
    {
        // Returns null when no toggle in the group is on.
        return ActiveToggles().FirstOrDefault();
    }

    public bool IsSelected()
    {
        foreach (Toggle toggle in toggles)
        {
            if (toggle.isOn)
            {
                return true;
            }
        }

        return false;
    }

    public delegate void ChangedEventHandler(Toggle newActive);
    public event ChangedEventHandler OnChange;

    protected virtual void DoOnChange(Toggle newactive)
    {
        var handler = OnChange;
        if (handler != null)
        {
            handler(newactive);
        }
    }
}
