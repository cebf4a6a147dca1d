/*
 * Shows which desk tool is in use by moving the tools vertically. Selecting an element sets it to
 * UsedHeight, sets the other elements and the eraser to NotUsedHeight, and records the element.
 * Selecting the eraser sets it to UsedHeight and moves every element to EraserSelectedHeight. The
 * first element is selected at Start. The last selected element stays recorded while the eraser is
 * active, so GetLastSelectedBrush still returns it then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class DeskManager : MonoBehaviour
{

    public List<GameObject> DeskElements;
    public GameObject Eraser;

    public float UsedHeight;
    public float NotUsedHeight;
    public float EraserSelectedHeight;

    private GameObject _selectedGameObject;
    private bool _eraserSelected;

    private void Start()
    {
        if (DeskElements != null && DeskElements.Count > 0)
            OnElementUsed(DeskElements[0]);
    }

    public void OnElementUsed(GameObject go)
    {
        if (DeskElements == null) 
            return;

        // An object that is neither a listed element nor the eraser changes nothing.
        if (DeskElements.Contains(go))
        {
            SetHeight(Eraser, NotUsedHeight);
            _eraserSelected = false;
            for (int i = 0; i < DeskElements.Count; i++)
            {
                if (DeskElements[i] == go)
                {
                    SetHeight(DeskElements[i], UsedHeight);
                    _selectedGameObject = go;
                }
                else
                {
                    SetHeight(DeskElements[i], NotUsedHeight);
                }
            }
        }
        else if (Eraser && Eraser == go)
        {
            SetHeight(Eraser, UsedHeight);
            _eraserSelected = true;
            for (int i = 0; i < DeskElements.Count; i++)
            {
                SetHeight(DeskElements[i], EraserSelectedHeight);
            }
        }
    }

    private void SetHeight(GameObject element, float height)
    {
        var trans = element.transform;
        var pos = trans.localPosition;
        pos.y = height;
        trans.localPosition = pos;
    }

    public bool IsEraserSelected()
    {
        return _eraserSelected;
    }

    public BrushSelectionButton GetLastSelectedBrush()
    {
        // Returns null if the selected element has no BrushSelectionButton, and throws if nothing
        // has been selected yet.
        return _selectedGameObject.GetComponent<BrushSelectionButton>();
    }
}
