/*
 * Camera transition driven by shader properties on transitionMaterial. TransitionOut first flashes
 * the screen white twice through _Fade. It then switches to black and sweeps _Cutoff from 0 to 1
 * over transitionOutDuration using the out texture, and holds for half a second. TransitionIn
 * sweeps _Cutoff back from 1 to 0 using the in texture. All timing uses unscaled delta time, so
 * the effects keep running when Time.timeScale is 0.
 */
using System.Collections;
using TelneRen.Gameplay;
using UnityEngine;

public class BattleTransition : CameraTransitionBase
{
    public Texture transitionInTexture;
    public Texture transitionOutTexture;

    private RenderTexture tempRenderTexture;

    private void Start()
    {
        transitionMaterial.SetFloat("_Fade", 1f);
        transitionMaterial.SetFloat("_Cutoff", 0f);
    }

    public override IEnumerator TransitionIn()
    {
        transitionMaterial.SetTexture("_TransitionTex", transitionInTexture);
        yield return TransitionCutoff(transitionInDuration, 1f, 0f);
    }

    public override IEnumerator TransitionOut()
    {
        transitionMaterial.SetColor("_Color", Color.white);
        transitionMaterial.SetFloat("_Fade", 0f);
        transitionMaterial.SetFloat("_Cutoff", 1f);

        yield return FlashScreenCoroutine(0.4f, 0.5f, 2);

        transitionMaterial.SetFloat("_Fade", 1f);
        transitionMaterial.SetFloat("_Cutoff", 0f);

        transitionMaterial.SetColor("_Color", Color.black);
        transitionMaterial.SetTexture("_TransitionTex", transitionOutTexture);
        yield return TransitionCutoff(transitionOutDuration, 0f, 1f);

        yield return new WaitForSeconds(0.5f);
    }

    private IEnumerator TransitionCutoff(float transitionTime, float from, float to)
    {
        yield return new WaitForEndOfFrame();
        // The lerp factor t / transitionTime stays below 1 inside the loop. The final line sets
        // the exact end value, which also covers a zero duration, where the loop never runs.
        for (float t = 0; t < transitionTime; t += Time.unscaledDeltaTime)
        {
            transitionMaterial.SetFloat("_Cutoff", Mathf.Lerp(from, to, t / transitionTime));
            yield return null;
        }
        transitionMaterial.SetFloat("_Cutoff", to);
    }

    private IEnumerator FlashScreenCoroutine(float flashDuration, float maxFadeVal, int flashCount)
    {
        yield return new WaitForEndOfFrame();

        // Each flash is split into a rise and a fall of half the duration each; 0.4 gives 0.2 s up
        // to 0.5 and 0.2 s back down, repeated flashCount times.
        flashDuration = flashDuration / 2;
        for (int i = 0; i < flashCount; i++)
        {
            for (float j = 0; j < flashDuration; j += Time.unscaledDeltaTime)
            {
                transitionMaterial.SetFloat("_Fade", Mathf.Lerp(0f, maxFadeVal, j / flashDuration));
                yield return null;
            }

            for (float j = 0; j < flashDuration; j += Time.unscaledDeltaTime)
            {
                transitionMaterial.SetFloat("_Fade", Mathf.Lerp(maxFadeVal, 0f, j / flashDuration));
                yield return null;
            }
        }
    }
}
