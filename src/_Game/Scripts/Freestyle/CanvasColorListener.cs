using UnityEngine;
using UnityEngine.UI;

//Use this to update a Sprite when Canvas color is changed.
public class CanvasColorListener : MonoBehaviour
{

    public PaintTexture Canvas;

    public Image Sprite;

    //Listener for changing Canvas color.
    private void OnEnable()
    {
        if (Canvas)
        {
            // Undone in OnDisable, so a disabled listener leaves no handler on the canvas. Canvas
            // must be set before enabling.
            Canvas.OnColorChanged += OnColorChanged;
        }
    }

    //Listener for changing Canvas color.
    private void OnDisable()
    {
        if (Canvas)
        {
            Canvas.OnColorChanged -= OnColorChanged;
        }
    }

    //Set Sprite color for the new Default Color.
    public void OnColorChanged(Color32 color)
    {
        if (Sprite)
        {
            Sprite.color = color;
        }
    }
}
