/*
 * Plays the full-screen result shown when the player or an enemy runs away. Each coroutine first
 * resets through TurnOff, makes the canvas group visible and clickable, and fades the background
 * in. It then shows one side's footprints and banner while hiding the other side's, and finally
 * pops in the reset button. _player records which sequence ran last, and OnResetButtonPressed
 * reads it.
 */
using System;
using System.Collections;
using Gallanix.PlatformSystem;
using DG.Tweening;
using TelneRen.UI;
using UnityEngine;
using UnityEngine.UI;

public class RanAwayPanel : MonoBehaviour
{
    public Image backgroundImage;
    public FootprintHolder monsterFootprintHolder;
    public FootprintHolder playerFootprintHolder;
    public GameObject resetButton;
    public RectTransform monsterBanner;
    public RectTransform playerBanner;

    private CanvasGroup _canvasGroup;

    private void Awake()
    {
        // Starts hidden, so the panel takes no input until a sequence runs.
        _canvasGroup = GetComponent<CanvasGroup>();

        TurnOff();
    }

    private bool _player;

    /// <summary>
    /// Timeline: a 1 s wait, then footprints until their coroutine finishes, a banner fade from 0
    /// to 1 over 3 s, footprint animation 2 s later, and the reset button 1 s after that.
    /// </summary>
    public IEnumerator ShowPlayerRanAwayCoroutine()
    {
        _player = true;

        TurnOff();

        _canvasGroup.alpha = 1;
        _canvasGroup.interactable = true;
        _canvasGroup.blocksRaycasts = true;
        
        // TurnOff has just set the alpha to 0 at once, so this fade rises from 0. Because
        // ignoreTimeScale is false, it follows Time.timeScale.
        backgroundImage.CrossFadeAlpha(0.95f, 2f, false);

        yield return new WaitForSeconds(1f);

        monsterFootprintHolder.gameObject.SetActive(false);
        
        playerFootprintHolder.gameObject.SetActive(true);
        monsterBanner.gameObject.SetActive(false);

        // Waits for the whole footprint coroutine, so the banner appears only after every
        // footprint is shown.
        yield return StartCoroutine(playerFootprintHolder.ShowFootprintsCoroutine());
        
        playerBanner.gameObject.SetActive(true);
        playerBanner.transform.localScale = Vector3.one;
        playerBanner.GetComponent<CanvasGroup>().alpha = 0f;
        playerBanner.GetComponent<CanvasGroup>().DOFade(1, 3f).SetEase(Ease.Linear);

        yield return new WaitForSeconds(2f);
        
        playerFootprintHolder.StartFootprintAnimation();

        yield return new WaitForSeconds(1f);

        resetButton.SetActive(true);
        // From() starts the tween at scale 0 and ends at the unit scale that TurnOff set.
        resetButton.transform.DOScale(0, 1f).From().SetEase(Ease.OutBack);
    }


    private PlataformerEnemySpawner refSpawner;
    /// <summary>
    /// Same timeline as the player sequence, using the monster side; the spawner is kept for
    /// OnResetButtonPressed.
    /// </summary>
    public IEnumerator ShowEnemyRanAwayCoroutine(PlataformerEnemySpawner refSpawner)
    {
        _player = false;
        this.refSpawner = refSpawner;
        
        TurnOff();

        _canvasGroup.alpha = 1;
        _canvasGroup.interactable = true;
        _canvasGroup.blocksRaycasts = true;
        
        backgroundImage.CrossFadeAlpha(0.95f, 2f, false);

        yield return new WaitForSeconds(1f);

        monsterFootprintHolder.gameObject.SetActive(true);
        
        playerFootprintHolder.gameObject.SetActive(false);
        playerBanner.gameObject.SetActive(false);

        yield return StartCoroutine(monsterFootprintHolder.ShowFootprintsCoroutine());
        
        monsterBanner.gameObject.SetActive(true);
        monsterBanner.transform.localScale = Vector3.one;
        monsterBanner.GetComponent<CanvasGroup>().alpha = 0f;
        monsterBanner.GetComponent<CanvasGroup>().DOFade(1, 3f).SetEase(Ease.Linear);

        yield return new WaitForSeconds(2f);
        
        monsterFootprintHolder.StartFootprintAnimation();

        yield return new WaitForSeconds(1f);

        resetButton.SetActive(true);
        resetButton.transform.DOScale(0, 1f).From().SetEase(Ease.OutBack);
    }

    /// <summary>
    /// Returns the panel to its hidden state. The background alpha drops to 0 at once, and the
    /// reset button, both footprint sets and both banners are hidden at unit scale. The canvas
    /// group is made transparent and stops taking input.
    /// </summary>
    public void TurnOff()
    {
        backgroundImage.CrossFadeAlpha(0f, 0f, true);
        resetButton.SetActive(false);
        resetButton.transform.localScale = Vector3.one;

        playerBanner.gameObject.SetActive(false);
        playerFootprintHolder.gameObject.SetActive(false);
        playerFootprintHolder.HideFootprints();
        playerBanner.transform.localScale = Vector3.one;
        playerBanner.gameObject.SetActive(false);

        monsterBanner.gameObject.SetActive(true);
        monsterFootprintHolder.HideFootprints();
        monsterBanner.transform.localScale = Vector3.one;
        monsterBanner.gameObject.SetActive(false);


        _canvasGroup.alpha = 0f;
        _canvasGroup.interactable = false;
        _canvasGroup.blocksRaycasts = false;
    }

    public void OnResetButtonPressed()
    {
        if (!_player)
        {
            // Only after the enemy sequence is the stored spawner told to despawn. Unity's float
            // Random.Range includes both ends, so the delay falls between 20 and 40 seconds.
            refSpawner.TimedDespawn(UnityEngine.Random.Range(20f, 40f));
        }
    }
}
