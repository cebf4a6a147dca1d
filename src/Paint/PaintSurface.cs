using System;
using UnityEngine;
using UnityEngine.EventSystems;

// What the level drawing pad (EP_DrawPadRT) and the freestyle canvas (PaintTexture) share: a press and a drag over
// this object's RectTransform stamp a tip along the stroke into the in-memory texture its RawImage shows.
public abstract class PaintSurface : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler
{
    protected Texture2D _texture;
    protected Color32[] _pixels;
    protected bool _pressed;

    private Vector2 _lastPoint;
    private float _spacing;

    // Whether a press starts a stroke now
    protected virtual bool CanPaint
    {
        get { return true; }
    }

    // Readies the tip of a new stroke; returns the distance between stamps in texture pixels
    protected abstract float BeginStroke();

    protected abstract void Stamp(Vector2 center);

    public void OnPointerDown(PointerEventData eventData)
    {
        Vector2 point;
        if (CanPaint && ToPixel(eventData, out point))
        {
            _spacing = BeginStroke();
            Stamp(point);
            _lastPoint = point;
            _pressed = true;
            ApplyPixels();
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        StrokeTo(eventData);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        StrokeTo(eventData);
        _pressed = false;
    }

    private void StrokeTo(PointerEventData eventData)
    {
        Vector2 point;
        if (!_pressed || !ToPixel(eventData, out point))
        {
            return;
        }

        int steps = Mathf.CeilToInt(Vector2.Distance(_lastPoint, point) / _spacing);

        for (int i = 1; i <= steps; i++)
        {
            Stamp(Vector2.Lerp(_lastPoint, point, (float)i / steps));
        }

        _lastPoint = point;
        ApplyPixels();
    }

    // Screen point (pixels of the screen) to texture pixel through this object's RectTransform
    private bool ToPixel(PointerEventData eventData, out Vector2 point)
    {
        RectTransform rectTransform = (RectTransform)transform;
        Vector2 local;
        point = Vector2.zero;

        if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, eventData.position, eventData.pressEventCamera, out local))
        {
            return false;
        }

        Rect rect = rectTransform.rect;
        point = new Vector2((local.x - rect.x) / rect.width * _texture.width, (local.y - rect.y) / rect.height * _texture.height);
        return true;
    }

    // Calls paint(tip index, pixel index) for each cell of a width x height tip centred there that lies on the texture
    protected void ForEachTexel(Vector2 center, int width, int height, Action<int, int> paint)
    {
        int left = Mathf.RoundToInt(center.x - width / 2f);
        int bottom = Mathf.RoundToInt(center.y - height / 2f);

        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                int px = left + x;
                int py = bottom + y;

                if (px >= 0 && py >= 0 && px < _texture.width && py < _texture.height)
                {
                    paint(y * width + x, py * _texture.width + px);
                }
            }
        }
    }

    protected void ApplyPixels()
    {
        _texture.SetPixels32(_pixels);
        _texture.Apply();
    }
}
