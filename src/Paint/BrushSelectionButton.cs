/*
 * Button that, when clicked, tells a PaintTexture whether to use a custom brush color and which
 * brush index to select. ChangeSprite shows the icon for that index, or hides the button when the
 * index is -1.
 */
using UnityEngine;
using UnityEngine.UI;

public class BrushSelectionButton : MonoBehaviour
{
    public int BrushIndex;
    public bool UseCustomColor;

    public PaintTexture Canvas;

    public Image BrushSprite;
    public Sprite[] BrushIcon;


    public void OnClick()
    {
        if (Canvas)
        {
            Canvas.UseCustomBrushColor = UseCustomColor;
            Canvas.ChangeCurrentBrush(BrushIndex);
        }
    }

    public void ChangeSprite()
    {
        if (!BrushSprite)
            return;

        // Index -1 has no icon entry, so the button is hidden rather than reading BrushIcon.
        if (BrushIndex == -1)
        {
            this.gameObject.SetActive(false);
            return;
        }

        BrushSprite.sprite = BrushIcon[BrushIndex];
    }
}
