// Stand-in for the Unity engine (UnityEngine.UI): Graphic, MaskableGraphic, Image, RawImage and Text (values only, nothing is drawn).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Unity's Graphic is abstract; this one can be used as a component itself.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;

        // CrossFadeAlpha fades the drawn alpha (not color) over time, linearly, as the canvas renderer's alpha.
        float fadeFrom = 1f, fadeTo = 1f, fadeStart, fadeTime;
        bool fadeUnscaled;
        float Now => fadeUnscaled ? Time.unscaledTime : Time.time;
        internal float drawnAlpha => fadeTime <= 0f ? fadeTo : Mathf.Lerp(fadeFrom, fadeTo, (Now - fadeStart) / fadeTime);

        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            fadeFrom = drawnAlpha;
            fadeTo = alpha;
            fadeUnscaled = ignoreTimeScale;
            fadeStart = Now;
            fadeTime = duration;
        }
    }

    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        float fill = 1f;
        public Sprite sprite { get; set; }
        public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }

    public class Text : MaskableGraphic
    {
        string value = "";
        public string text { get => value; set => this.value = value ?? ""; }
    }
}
