using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The freestyle canvas: pointer presses and drags over its RectTransform stamp the current brush
// (or rub out back to the starting picture) in an in-memory texture, shown by the RawImage on the same object.
public class PaintTexture : PaintSurface
{
    public enum DrawMode
    {
        Brush,
        Eraser
    }

    public List<Brush> Brushes;

    // Size of a blank canvas (a MainTex gives its own)
    public int Width = 1024;
    public int Height = 768;
    public Color32 BackgroundColor = Color.white;

    public Action<Color32> OnColorChanged;

    public Texture2D MainTex { get; set; }

    public bool UseCustomBrushColor { get; set; } = true;

    public bool AllowDirectInput { get; set; }

    public Color32 PaintColor
    {
        get { return _paintColor; }
        set
        {
            _paintColor = value;

            if (OnColorChanged != null)
            {
                OnColorChanged(value);
            }
        }
    }

    private Color32 _paintColor = Color.black;
    private DrawMode _drawMode = DrawMode.Brush;
    private int _brushIndex;
    private int _brushWidth = 32;
    private int _brushHeight = 32;
    private int _eraserWidth = 32;
    private int _eraserHeight = 32;

    private Color32[] _original;

    private Color32[] _stamp;
    private int _stampWidth;
    private int _stampHeight;
    private bool _eraseStroke;

    public void InitializeData()
    {
        int width = MainTex != null ? MainTex.width : Width;
        int height = MainTex != null ? MainTex.height : Height;
        Color32[] source = MainTex != null ? MainTex.GetPixels32() : null;

        _texture = new Texture2D(width, height);
        _original = new Color32[width * height];

        for (int i = 0; i < _original.Length; i++)
        {
            _original[i] = source != null && source.Length == _original.Length ? source[i] : BackgroundColor;
        }

        _pixels = (Color32[])_original.Clone();
        _pressed = false;
        ApplyPixels();

        RawImage display = GetComponent<RawImage>();
        if (display != null)
        {
            display.texture = _texture;
        }
    }

    // Choosing a brush paints with it (leaves the eraser)
    public void ChangeCurrentBrush(int index)
    {
        _brushIndex = index;
        _drawMode = DrawMode.Brush;
    }

    public void SetCustomBrush(int index)
    {
        ChangeCurrentBrush(index);
    }

    public void ChangeCurrentBrushSize(int width, int height)
    {
        _brushWidth = width;
        _brushHeight = height;
    }

    public void ChangeCurrentEraserSize(int width, int height)
    {
        _eraserWidth = width;
        _eraserHeight = height;
    }

    public void SetDrawMode(DrawMode mode)
    {
        _drawMode = mode;
    }

    // The desk eraser's button: rub out until a colour is chosen
    public void UseEraser()
    {
        SetDrawMode(DrawMode.Eraser);
    }

    protected override bool CanPaint
    {
        get { return AllowDirectInput && _texture != null; }
    }

    // The stamp of this stroke: the brush texture scaled to the brush size, tinted with PaintColor or in its
    // own colours; an oval when erasing or when the brush texture has no opaque pixel. Alpha is the coverage.
    // Stamps lie the brush's separation (a quarter of the stamp without a brush) apart.
    protected override float BeginStroke()
    {
        bool erasing = _drawMode != DrawMode.Brush;
        Brush brush = !erasing && Brushes != null && _brushIndex >= 0 && _brushIndex < Brushes.Count ? Brushes[_brushIndex] : null;
        Texture2D tip = brush != null ? brush.BrushTexture : null;
        bool covered = false;

        _stampWidth = Mathf.Max(1, erasing ? _eraserWidth : _brushWidth);
        _stampHeight = Mathf.Max(1, erasing ? _eraserHeight : _brushHeight);
        _stamp = new Color32[_stampWidth * _stampHeight];

        if (tip != null && tip.width > 0 && tip.height > 0)
        {
            Color32[] tipPixels = tip.GetPixels32();

            for (int y = 0; y < _stampHeight; y++)
            {
                for (int x = 0; x < _stampWidth; x++)
                {
                    Color32 texel = tipPixels[(y * tip.height / _stampHeight) * tip.width + x * tip.width / _stampWidth];
                    Color32 color = UseCustomBrushColor ? _paintColor : texel;
                    color.a = (byte)(texel.a * color.a / 255);
                    _stamp[y * _stampWidth + x] = color;
                    covered |= texel.a > 0;
                }
            }
        }

        if (!covered)
        {
            for (int y = 0; y < _stampHeight; y++)
            {
                for (int x = 0; x < _stampWidth; x++)
                {
                    Vector2 offset = new Vector2((x + 0.5f) / _stampWidth - 0.5f, (y + 0.5f) / _stampHeight - 0.5f);
                    Color32 color = _paintColor;
                    color.a = offset.sqrMagnitude <= 0.25f ? (erasing ? (byte)255 : color.a) : (byte)0;
                    _stamp[y * _stampWidth + x] = color;
                }
            }
        }

        _eraseStroke = erasing;
        return Mathf.Max(1f, (brush != null ? brush.Separation : 0.25f) * Mathf.Min(_stampWidth, _stampHeight));
    }

    protected override void Stamp(Vector2 center)
    {
        ForEachTexel(center, _stampWidth, _stampHeight, (stamp, pixel) =>
        {
            Color32 color = _stamp[stamp];

            if (color.a > 0)
            {
                Color32 target = _eraseStroke ? _original[pixel] : color;
                target.a = _eraseStroke ? target.a : (byte)255;
                _pixels[pixel] = Color32.Lerp(_pixels[pixel], target, color.a / 255f);
            }
        });
    }
}
