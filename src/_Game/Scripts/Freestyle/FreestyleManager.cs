/*
 * Prepares the painting canvas at Start. It initializes the canvas with no source texture and
 * takes the first color button's color as the paint color. It then selects the first brush
 * button's brush and applies the default brush size before enabling direct input. SetBrushColors
 * and SetBrushTypes copy a list of colors or brush indexes onto the buttons in order. A null
 * button is skipped without consuming a value, and the first value of the list is then made
 * current on the canvas.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using TelneRen.Utils;
using UnityEngine.UI;

public class FreestyleManager : MonoBehaviour
{
    public PaintTexture Canvas;

    public List<ColorSelectionButton> BrushColorButtons;

    public List<BrushSelectionButton> BrushSelectionButtons;

    public BrushSizeSelectionButton DefaultBrushSizeButton;

    public List<ColorList> AvailableColorLists;

    [HideInInspector]
    public bool IsGameContinuation;

    void Awake()
    {
    }


    void Start()
    {
        Texture2D canvasData = null;

        SetCanvas(canvasData);

        if (Canvas && BrushColorButtons.Count > 0)
            Canvas.PaintColor = BrushColorButtons[0].BrushColor;

        List<int> brushTypes = null;
        if (brushTypes == null && Canvas != null && BrushSelectionButtons != null && BrushSelectionButtons.Count > 0)
            Canvas.SetCustomBrush(BrushSelectionButtons[0].BrushIndex);

        SetBrushTypes(brushTypes);

        if (Canvas && DefaultBrushSizeButton)
            Canvas.ChangeCurrentBrushSize(DefaultBrushSizeButton.Width, DefaultBrushSizeButton.Height);

        Canvas.AllowDirectInput = true;
    }

    void SetCanvas(Texture2D texture)
    {
        if (!Canvas) return;

        Canvas.MainTex = texture;
        Canvas.InitializeData();
    }

    void SetBrushColors(List<Color32> brushColors)
    {
        if (brushColors == null || BrushColorButtons == null || brushColors.Count <= 0 || BrushColorButtons.Count <= 0)
            return;

        int brushColorIndex = 0;

        for (int i = 0; i < BrushColorButtons.Count; ++i)
        {
            // Example: with three colors and buttons [A, null, B, C, D], A gets color 0, the null
            // slot is skipped, B gets color 1, C gets color 2, and D keeps its current color.
            if (brushColorIndex >= brushColors.Count)
                break;

            if (BrushColorButtons[i] == null)
                continue;

            BrushColorButtons[i].SetColor(brushColors[brushColorIndex]);
            ++brushColorIndex;
        }

        // The guard checks the button count, but the color it applies is brushColors[0], which the
        // early return has already shown to exist.
        if (Canvas && BrushColorButtons.Count > 0)
            Canvas.PaintColor = brushColors[0];
    }

    void SetBrushTypes(List<int> types)
    {
        if (BrushSelectionButtons == null || types == null)
            return;

        int brushSelectionIndex = 0;

        for (int i = 0; i < BrushSelectionButtons.Count; ++i)
        {
            // Stops once the types run out; any remaining buttons keep their current brush index.
            if (brushSelectionIndex >= types.Count)
                break;

            if (BrushSelectionButtons[i] == null)
                continue;

            BrushSelectionButtons[i].BrushIndex = types[brushSelectionIndex];
            // The sprite is refreshed after the index has changed.
            BrushSelectionButtons[i].ChangeSprite();

            ++brushSelectionIndex;
        }

        if (Canvas && types.Count > 0)
            Canvas.SetCustomBrush(types[0]);
    }
}
