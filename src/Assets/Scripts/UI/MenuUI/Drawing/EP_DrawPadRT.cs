/*
 * Awake builds the texture through ClearCanvasHistory. UI buttons then set the size, colour, pen
 * and tip texture, which take effect at the next press, when PaintSurface calls BeginStroke to
 * rebuild the tip and then Stamp along the drag. SaveMesh copies the pixels into a new texture and
 * hands its PNG to SaveStateManager.
 */
using System;
using System.Collections.Generic;
using TelneRen.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// The level drawing pad: pointer presses and drags over its RectTransform paint strokes
// into an in-memory texture, shown by the RawImage on the same object.
public class EP_DrawPadRT : PaintSurface
{
    public int textureWidth = 800;
    public int textureHeight = 600;
    public Color paperColor = Color.white;

    // Brush diameters in texture pixels, one per size button (Drawing.sizeSelectionSpriteList)
    public List<int> brushSizes = new List<int> { 6, 12, 24 };

    // Pen buttons; the selected one is drawn bigger. The eraser paints the paper colour back.
    public List<RectTransform> toolButtons;
    public RectTransform eraserTool;

    /// <summary>
    /// Static, so every pad shares it; it keeps save times strictly increasing.
    /// </summary>
    private static int _lastSaveTime;

    /// <summary>
    /// Tip alpha per cell, _tipSize squared cells, rebuilt at each press.
    /// </summary>
    private float[] _tip;
    private int _tipSize;
    private Texture2D _tipTexture;
    private Color32 _inkColor = Color.black;
    private int _size = 12;
    private bool _erasing;
    private bool _hasDrawing;

    private void Awake()
    {
        ClearCanvasHistory();
    }

    public void OnClickSize(int sizeIndex)
    {
        // Out-of-range indices clamp: 5 picks 24 from the default sizes.
        _size = brushSizes[Mathf.Clamp(sizeIndex, 0, brushSizes.Count - 1)];
    }

    public void OnClickColor(GameObject swatch)
    {
        Image image = swatch != null ? swatch.GetComponent<Image>() : null;

        if (image != null)
        {
            _inkColor = image.color;
        }
    }

    public void OnClickPen(RectTransform toolButton)
    {
        // Any other button, or null, turns erasing off.
        _erasing = toolButton != null && toolButton == eraserTool;

        if (toolButtons != null)
        {
            for (int i = 0; i < toolButtons.Count; i++)
            {
                toolButtons[i].localScale = Vector3.one * (toolButtons[i] == toolButton ? 1.2f : 1f);
            }
        }
    }

    public void OnClickTool(Texture2D brushTexture)
    {
        _tipTexture = brushTexture;
    }

    public void ClearCanvasHistory()
    {
        // The texture is made once, at the sizes set then; later calls only repaint the paper.
        if (_texture == null)
        {
            _texture = new Texture2D(textureWidth, textureHeight);
            _pixels = new Color32[textureWidth * textureHeight];

            RawImage display = GetComponent<RawImage>();
            if (display != null)
            {
                display.texture = _texture;
            }
        }

        Color32 paper = paperColor;
        for (int i = 0; i < _pixels.Length; i++)
        {
            _pixels[i] = paper;
        }

        _hasDrawing = false;
        // Also ends a stroke in progress.
        _pressed = false;
        ApplyPixels();
    }

    public bool HasDrawing()
    {
        return _hasDrawing;
    }

    public Texture2D SaveMesh()
    {
        Texture2D picture = new Texture2D(textureWidth, textureHeight);
        picture.SetPixels32((Color32[])_pixels.Clone());
        picture.Apply();

        string[] sceneName = SceneManager.GetActiveScene().name.Split('-');
        // Two saves in the same second get, say, 1000 and 1001.
        _lastSaveTime = Math.Max((int)DateTimeOffset.UtcNow.ToUnixTimeSeconds(), _lastSaveTime + 1);
        // Scene "Level-3" saves under "3"; a name without a dash saves under "1".
        MonoSingleton<SaveStateManager>.Instance.SaveDrawing(sceneName.Length > 1 ? sceneName[1] : "1", picture.EncodeToPNG(), _lastSaveTime);

        return picture;
    }

    protected override float BeginStroke()
    {
        BuildTip();
        _hasDrawing = true;
        // Stamps lie a quarter of the tip apart, at least one pixel: size 24 gives 6, size 6 gives
        // 1.5, size 2 gives 1.
        return Mathf.Max(1f, _tipSize / 4f);
    }

    // Tip alpha at the current size from the tool texture; round when the texture has no opaque pixel
    private void BuildTip()
    {
        _tipSize = _size;
        _tip = new float[_size * _size];
        bool covered = false;

        if (_tipTexture != null && _tipTexture.width > 0 && _tipTexture.height > 0)
        {
            Color32[] tipPixels = _tipTexture.GetPixels32();

            for (int y = 0; y < _size; y++)
            {
                for (int x = 0; x < _size; x++)
                {
                    // Nearest sample: a 64-pixel tip at size 12 reads texel 32 for cell 6.
                    float alpha = tipPixels[(y * _tipTexture.height / _size) * _tipTexture.width + x * _tipTexture.width / _size].a / 255f;
                    _tip[y * _size + x] = alpha;
                    covered |= alpha > 0f;
                }
            }
        }

        // No tool texture, or only transparent pixels, gives the round tip.
        if (!covered)
        {
            float radius = _size / 2f;
            for (int y = 0; y < _size; y++)
            {
                for (int x = 0; x < _size; x++)
                {
                    // At size 12 the corner cell's centre lies at (-5.5, -5.5), 60.5 squared units
                    // out against 36, so it stays clear.
                    _tip[y * _size + x] = new Vector2(x + 0.5f - radius, y + 0.5f - radius).sqrMagnitude <= radius * radius ? 1f : 0f;
                }
            }
        }
    }

    protected override void Stamp(Vector2 center)
    {
        Color32 color = _erasing ? (Color32)paperColor : _inkColor;
        ForEachTexel(center, _tipSize, _tipSize, (tip, pixel) =>
        {
            if (_tip[tip] > 0f)
            {
                // Tip alpha 0.5 moves the pixel halfway toward the colour.
                _pixels[pixel] = Color32.Lerp(_pixels[pixel], color, _tip[tip]);
            }
        });
    }
}
