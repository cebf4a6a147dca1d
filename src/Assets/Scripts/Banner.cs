/*
 * Fades the glow image's alpha toward 0.25 and back forever, one second per leg.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class Banner : MonoBehaviour
{
    public Text bannerText;
    public Image bannerOutline;
    public Image bannerGlow;

    private void Start()
    {
        bannerGlow.DOFade(0.25f, 1).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.Linear);
    }
}
