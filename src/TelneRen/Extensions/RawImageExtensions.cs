/*
 * SizeToParent sizes a RawImage to its texture's aspect ratio inside its parent's rect.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TelneRen.Extensions
{
    public static class RawImageExtensions
    {
        // Fits the image's texture, aspect kept, inside its parent's size less the padding on each axis.
        public static Vector2 SizeToParent(this RawImage image, float padding = 0f)
        {
            RectTransform rect = image.GetComponent<RectTransform>();
            RectTransform parent = rect.parent != null ? rect.parent.GetComponent<RectTransform>() : null;
            if (parent == null || image.texture == null)
            {
                // Without a parent RectTransform or a texture, the size stays unchanged.
                return rect.sizeDelta;
            }
            // The padding is taken once per axis, not once per side.
            float width = parent.rect.width - padding;
            float height = parent.rect.height - padding;
            float aspect = (float)image.texture.width / image.texture.height;
            // With a 800x600 parent and a 1024x512 texture, the aspect is 2, and 800/2 = 400 fits
            // under 600, giving 800x400. A 512x1024 texture has aspect 0.5, and 800/0.5 = 1600
            // exceeds 600, so the result is 300x600.
            Vector2 size = width / aspect <= height ? new Vector2(width, width / aspect) : new Vector2(height * aspect, height);
            // sizeDelta equals the rect's size only when its anchors meet at one point.
            rect.sizeDelta = size;
            return size;
        }
    }
}
