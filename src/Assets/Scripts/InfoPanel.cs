/*
 * Paged info panel that fades in and out through a CanvasGroup and slides a strip of pages
 * sideways, 1024 units per page. When subscribeToEvents is set, it opens on the PausePanel's
 * OnShowInfo event. Closing it also deactivates the top bar's pause outside the MainMenu scene and
 * raises OnHideInfo. The arrow buttons track currentIndex against indexTotal, and the panel can
 * close itself three seconds after the last page is reached.
 */
using System;
using TelneRen.Extensions;
using TelneRen.UI;
using DG.Tweening;
using UnityEngine;

public class InfoPanel : PanelBase
{
    public EventHandler OnHideInfo;
    public GameObject tutorialContentHolder;
    public GameObject infoTotalHolder;
    public GameObject leftButton;
    public GameObject rightButton;

    public CanvasGroup canvasGroup;
    public bool subscribeToEvents = true;

    public bool closeOnLastFrame;
    
    private int currentIndex;
    private int indexTotal;

    private PausePanel _pausePanel;

    /// <summary>
    /// Starts hidden, non-interactive and on the first page. indexTotal is the last page index, so
    /// a holder with 4 child pages gives 3.
    /// </summary>
    protected override void Init()
    {
        currentIndex = 0;
        leftButton.SetActive(false);

        canvasGroup = GetComponent<CanvasGroup>();
        canvasGroup.blocksRaycasts = false;
        canvasGroup.interactable = false;
        canvasGroup.alpha = 0;

        indexTotal = infoTotalHolder.transform.childCount - 1;
    }

    private void Start()
    {
    }

    private void OnEnable()
    {
        if(subscribeToEvents)
        {
            // The PausePanel is looked up on each enable and subscribed to only if one exists.
            _pausePanel = FindObjectOfType<PausePanel>();

            if(_pausePanel != null)
            {
                _pausePanel.OnShowInfo += HandleShow;
            }
        }
    }

    private void OnDisable()
    {
        // The null check keeps this matched with OnEnable, which subscribes only when a PausePanel
        // was found.
        if(subscribeToEvents && _pausePanel != null)
        {
            _pausePanel.OnShowInfo -= HandleShow;
        }
    }

    public void ShowInfo()
    {
        // Completes and kills any running fade on the group first, so the new fade does not fight
        // an earlier one.
        DOTween.Kill(canvasGroup, true);
        // Input is enabled only after the 0.5 s delay plus the 0.5 s fade, one second after the
        // call.
        canvasGroup.DOFade(1f, 0.5f).SetDelay(0.5f).OnComplete(SetInteractableTrue);
    }

    public void HideInfo()
    {
        // Cancels a pending auto-close from MoveRight, so a manual close does not trigger a second
        // HideInfo.
        CancelInvoke("HideInfo");
        if(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != "MainMenu")
        {
            GameObject topBarObject = GameObject.Find("TopBarPanel");

            if(topBarObject != null)
            {
                TopBarPanel topBarPanel = topBarObject.GetComponent<TopBarPanel>();

                if(topBarPanel != null)
                {
                    topBarPanel.DeactivatePause();
                }
            }

        }

        DOTween.Kill(canvasGroup, true);
        // The group stays clickable during the fade-out and turns non-interactive when the fade
        // completes.
        canvasGroup.DOFade(0f, 0.5f).OnComplete(SetInteractableFalse);

        OnHideInfo.SafeInvoke(this, EventArgs.Empty);
    }

    public void SetInteractableTrue()
    {
        canvasGroup.blocksRaycasts = true;
        canvasGroup.interactable = true;
    }

    private void SetInteractableFalse()
    {
        canvasGroup.blocksRaycasts = false;
        canvasGroup.interactable = false;
    }

    public void MoveRight()
    {
        currentIndex++;
        // The last page hides the right arrow and, with closeOnLastFrame, schedules HideInfo in 3
        // seconds.
        if(currentIndex == indexTotal)
        {
            rightButton.SetActive(false);
            leftButton.SetActive(true);

            if(closeOnLastFrame)
            {
                Invoke("HideInfo", 3f);
            }
        }
        else
        {
            rightButton.SetActive(true);
            leftButton.SetActive(true);
        }
        DOTween.Kill(infoTotalHolder.GetComponent<RectTransform>());
        // Kills any running slide so rapid clicks do not stack. Page 2 lands at x = -2048.
        infoTotalHolder.GetComponent<RectTransform>().DOAnchorPosX(-1024 * currentIndex, 0.25f).SetEase(Ease.InOutExpo);
    }

    public void MoveLeft()
    {
        // Going back cancels the scheduled auto-close from the last page.
        CancelInvoke("HideInfo");
        currentIndex--;
        if(currentIndex == 0)
        {
            leftButton.SetActive(false);
            rightButton.SetActive(true);
        }
        else
        {
            leftButton.SetActive(true);
            rightButton.SetActive(true);
        }
        DOTween.Kill(infoTotalHolder.GetComponent<RectTransform>());
        infoTotalHolder.GetComponent<RectTransform>().DOAnchorPosX(-1024 * currentIndex, 0.25f).SetEase(Ease.InOutExpo);
    }

    public void HandleShow()
    {
        Show(true);
    }
}
