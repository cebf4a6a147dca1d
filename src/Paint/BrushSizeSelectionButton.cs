/*
 * Size button that sends its Width and Height to the canvas as both the brush size and the eraser
 * size. ChangeBrushSize is the path for selection from code: it also switches the toggle on, which
 * a click already does by itself.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Toggle))]
public class BrushSizeSelectionButton : MonoBehaviour
{
    public int Width;
    public int Height;

    public PaintTexture Canvas;
    private Toggle _toggle;

    // Use this for initialization
    void Start()
    {
        _toggle = GetComponent<Toggle>();
    }

    public void OnClick()
    {
        ChangeBrushSizeInCanvas();
    }

    /// <summary>
    /// Needs Start to have run first, because _toggle is only assigned there; IsSelected has the
    /// same need.
    /// </summary>
    public void ChangeBrushSize()
    {
        ChangeBrushSizeInCanvas();
        _toggle.isOn = true;
    }

    void ChangeBrushSizeInCanvas()
    {
        if (Canvas)
        {
            Canvas.ChangeCurrentBrushSize(Width, Height);
            Canvas.ChangeCurrentEraserSize(Width, Height);
        }
    }

    public bool IsSelected()
    {
        return _toggle.isOn;
    }
}
