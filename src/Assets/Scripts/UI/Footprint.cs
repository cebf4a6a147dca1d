/*
 * Shows, hides and pulses the glow overlay of a single footprint image, driven by FootprintHolder.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class Footprint : MonoBehaviour
{
    public Image footprint;
    public Image footprintGlow;

    /// <summary>
    /// An Inspector toggle: setting it plays one glow on the next frame and then clears itself.
    /// </summary>
    public bool glowNow;

    void Update()
    {
        if(glowNow)
        {
            GlowFootprint();
            glowNow = false;
        }
    }

    public void Hide()
    {
        footprint.gameObject.SetActive(false);
        footprintGlow.gameObject.SetActive(false);
    }

    public void Show()
    {
        footprint.gameObject.SetActive(true);
        footprintGlow.gameObject.SetActive(true);
        GlowFootprint();
    }

    public void GlowFootprint()
    {
        footprintGlow.color = new Color(footprintGlow.color.r, footprintGlow.color.g, footprintGlow.color.b, 0);

        // From() animates from full opacity down to the zero alpha set above, so each glow fades
        // out over one second.
        footprintGlow.DOFade(1, 1).From().SetEase(Ease.Linear);
    }
}
