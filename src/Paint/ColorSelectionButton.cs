/*
 * Color swatch whose Image shows BrushColor. A click sets the canvas paint color and passes the
 * color to the listener. If the desk reports the eraser as selected, the click also reactivates
 * the last brush button and puts the canvas back into Brush draw mode.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class ColorSelectionButton : MonoBehaviour
{
    #region properties
    public Color32 BrushColor = Color.white;
    public PaintTexture Canvas;
    public DeskManager Desk;

    private Image _sprite;

    public CanvasColorListener colorListener;

    #endregion

    void Awake()
    {
        _sprite = GetComponent<Image>();
        _sprite.color = BrushColor;
    }

    public void SetColor(Color32 color)
    {
        BrushColor = color;

        // SetColor can run before Awake, while _sprite is still null; Awake then applies the
        // stored BrushColor.
        if (_sprite)
        {
            _sprite.color = BrushColor;
        }
    }

    public void OnClick()
    {
        if (Canvas)
        {
            Canvas.PaintColor = BrushColor;
        }
        if (Desk)
        {
            // Picking a color while erasing returns to painting: the previous brush button is
            // clicked again and the desk marks it as the used element.
            if (Desk.IsEraserSelected())
            {

                var button = Desk.GetLastSelectedBrush();
                button.OnClick();
                Desk.OnElementUsed(button.gameObject);

                if (Canvas)
                {
                    Canvas.SetDrawMode(PaintTexture.DrawMode.Brush);
                }
            }
        }
        colorListener.OnColorChanged(BrushColor);
    }
}
