/*
 * Plays a trail of footprints in sequence. A looping coroutine pulses each footprint's glow in
 * list order, 0.1555 seconds apart, then pauses 2 seconds and repeats. The loop starts in Start
 * and is stopped by HideFootprints, which ShowFootprintsCoroutine calls before revealing the
 * footprints one by one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FootprintHolder : MonoBehaviour
{
    public List<Footprint> footprintList;
    int footprintIndex;
    float footprintWaitTime = 0.1555f;
    Coroutine loopCoroutine;
    /// <summary>
    /// An Inspector toggle that starts another loop on the next frame; that loop is not stored in
    /// loopCoroutine.
    /// </summary>
    public bool replayAnimation;

    void Start()
    {
        loopCoroutine = StartCoroutine(FootprintAnimationCoroutine());
    }

    void Update()
    {
        if (replayAnimation)
        {
            StartCoroutine(FootprintAnimationCoroutine());
            replayAnimation = false;
        }
    }

    public void HideFootprints()
    {
        if (loopCoroutine != null)
        {
            StopCoroutine(loopCoroutine);
        }

        for (int i = 0; i < footprintList.Count; i++)
        {
            footprintList[i].Hide();
        }
    }

    public IEnumerator ShowFootprintsCoroutine()
    {
        HideFootprints();

        for (int i = 0; i < footprintList.Count; i++)
        {
            footprintList[i].Show();

            yield return new WaitForSeconds(footprintWaitTime);
        }
    }

    /// <summary>
    /// ShowFootprintsCoroutine does not restart the loop, so call this afterwards to resume the
    /// pulsing.
    /// </summary>
    public void StartFootprintAnimation()
    {
        loopCoroutine = StartCoroutine(FootprintAnimationCoroutine());
    }

    IEnumerator FootprintAnimationCoroutine()
    {
        while (true)
        {
            for (int i = 0; i < footprintList.Count; i++)
            {
                footprintList[i].GlowFootprint();

                yield return new WaitForSeconds(footprintWaitTime);
            }

            yield return new WaitForSeconds(2);
        }
    }
}
