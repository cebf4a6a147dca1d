/*
 * Shows a modal message with confirm and cancel buttons, or with confirm only, by wiring each
 * PopupButton's action and animating the popup in. Any button first starts the close animation,
 * which switches the canvas group off when it finishes.
 */
using DG.Tweening;
using TelneRen.UI;
using UnityEngine;
using UnityEngine.UI;

public class PopupPanel : PanelBase
{
    // PUBLIC VARIABLES

    public GameObject popupHolder;
    public Image backgroundImage;
    public Text popupText;
    public PopupButton successButton;
    public PopupButton failButton;
    public Canvas canvas;

    // PUBLIC METHODS

    public void ShowDialogue(string text, System.Action OnSuccessAction = null, System.Action OnFailAction = null)
    {
        popupText.text = text;

        successButton.gameObject.SetActive(true);
        // Assigning HidePopup replaces whatever the button held from an earlier popup. The
        // caller's action is added after it, so closing starts before that action runs.
        successButton.OnClickAction = HidePopup;
        if(OnSuccessAction != null)
        {
            successButton.OnClickAction += OnSuccessAction;
        }

        failButton.gameObject.SetActive(true);
        failButton.OnClickAction = HidePopup;
        if(OnFailAction != null)
        {
            failButton.OnClickAction += OnFailAction;
        }
        
        AnimatePopupIn();
    }

    public void ShowAlert(string text)
    {
        popupText.text = text;

        failButton.gameObject.SetActive(false);

        successButton.gameObject.SetActive(true);
        successButton.OnClickAction = HidePopup;

        AnimatePopupIn();
    }

    // PRIVATE METHODS

    void AnimatePopupIn()
    {
        TurnOnScreen();

        // The background starts fully transparent and fades to 0.85 alpha over half a second while
        // the popup scales from 0 to 1.
        backgroundImage.color = new Color(backgroundImage.color.r, backgroundImage.color.g, backgroundImage.color.b, 0);
        backgroundImage.DOFade(0.85f, 0.5f);

        popupHolder.transform.localScale = Vector3.zero;
        popupHolder.transform.DOScale(1f, 0.5f).SetEase(Ease.OutBack);
    }

    void HidePopup()
    {
        backgroundImage.DOFade(0, 0.5f);
        // The canvas group is switched off only once the shrink finishes, so input stays blocked
        // during the closing animation.
        popupHolder.transform.DOScale(0f, 0.5f).SetEase(Ease.InBack).OnComplete(TurnOffScreen);
    }

    void TurnOnScreen()
    {
        canvas.enabled = true;
        CachedCanvasGroup.alpha = 1;
        CachedCanvasGroup.interactable = true;
        CachedCanvasGroup.blocksRaycasts = true;
    }

    void TurnOffScreen()
    {
        CachedCanvasGroup.alpha = 0;
        CachedCanvasGroup.interactable = false;
        CachedCanvasGroup.blocksRaycasts = false;
    }
}
