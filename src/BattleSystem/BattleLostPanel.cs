/*
 * Plays a timed defeat sequence as a coroutine that the caller must start. TurnOff restores every
 * element to its hidden starting state; it runs in Awake and again at the start of each run, so a
 * replay starts clean. The sequence plays a sound, fades in the background and starts the
 * particles. After that it fades in the banner, then, only if a comic sprite is set, moves the
 * banner to the top and fades the comic in. Last, it pops in the reset button.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TelneRen.Utils;
using UnityEngine;
using UnityEngine.UI;

public class BattleLostPanel : OptimizedGameObject
{
    public Image backgroundImage;
    public ParticleSystem dropParticles;
    public ParticleSystem dropSkullParticles;
    public GameObject resetButton;
    public RectTransform banner;
    public Image comicImage;
    public AudioClip battleLostSFX;

    private CanvasGroup canvasGroup;

    private void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();

        TurnOff();
    }

    public IEnumerator ShowBattleLostCoroutine()
    {
        CachedAudioSource.Play(battleLostSFX);

        TurnOff();
        canvasGroup.alpha = 1;
        canvasGroup.interactable = true;
        canvasGroup.blocksRaycasts = true;

        // TurnOff has just set the image alpha to 0, so this fades it from 0 to 0.95 over 2
        // seconds.
        backgroundImage.CrossFadeAlpha(0.95f, 2, false);

        yield return new WaitForSeconds(1f);

        dropParticles.Play();
        dropSkullParticles.Play();

        yield return new WaitForSeconds(1f);
        banner.gameObject.SetActive(true);
        banner.GetComponent<CanvasGroup>().alpha = 0;
        banner.GetComponent<CanvasGroup>().DOFade(1, 3).SetEase(Ease.Linear);

        yield return new WaitForSeconds(3f);

        // Without a comic sprite the reset button appears about 5 s after the start (1+1+3). With
        // one it appears at about 9 s.
        if(comicImage.sprite != null)
        {
            // Setting both anchors to (0.5, 1) pins the banner to top centre. The position then
            // puts it 25 units above that edge, at half scale.
            banner.DOAnchorMin(new Vector2(.5f, 1), 2f).SetEase(Ease.InOutExpo);
            banner.DOAnchorMax(new Vector2(.5f, 1), 2f).SetEase(Ease.InOutExpo);
            banner.DOAnchorPos(new Vector2(0f, 25), 2f).SetEase(Ease.InOutExpo);
            banner.transform.DOScale(.5f, 2).SetEase(Ease.InOutExpo);

            yield return new WaitForSeconds(1f);

            comicImage.gameObject.SetActive(true);
            // From() animates alpha from 0 up to the image's current alpha.
            comicImage.DOFade(0f, 2).From().SetEase(Ease.Linear);

            yield return new WaitForSeconds(3f);
        }

        resetButton.SetActive(true);
        // Scales up from 0 to the scale of 1 that TurnOff set, overshooting slightly with OutBack.
        resetButton.transform.DOScale(0f, 1).From().SetEase(Ease.OutBack);
    }

    public void TurnOff()
    {
        // Zero duration applies the transparent alpha at once.
        backgroundImage.CrossFadeAlpha(0, 0, true);
        dropParticles.Stop();
        dropSkullParticles.Stop();
        dropParticles.Clear();
        dropSkullParticles.Clear();
        // Restores the anchors, position and scale that the comic step tweens, so the next run
        // starts centred.
        banner.anchorMin = new Vector2(.5f, .5f);
        banner.anchorMax = new Vector2(.5f, .5f);
        banner.anchoredPosition = Vector2.zero;
        banner.transform.localScale = Vector3.one;
        banner.gameObject.SetActive(false);
        comicImage.gameObject.SetActive(false);
        resetButton.SetActive(false);
        resetButton.transform.localScale = Vector3.one;
        canvasGroup.alpha = 0;
        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;
    }

}
