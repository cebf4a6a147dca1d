/*
 * Slides a pause panel in and out when the top bar raises its pause events, and freezes the
 * player's CharacterController while the panel is shown. Its buttons only raise public actions
 * that other code handles. LoadMainMenu leaves pause on the top bar before loading the main menu
 * scene.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections;
using TelneRen.UI;
using TelneRen.Extensions;
using TelneRen.Utils;

public class PausePanel : PanelBase
{
	public System.Action OnShowBestiary;
	public System.Action OnShowMixer;
	public System.Action OnShowCloset;
	public System.Action OnShowDrawing;
	public System.Action OnShowInfo;
	public System.Action OnShowSettings;

	/// <summary>
	/// Found in OnEnable and used both for the subscriptions and by LoadMainMenu.
	/// </summary>
	private TopBarPanel _topBarPanel;
	
	protected override void Init()
	{
		
	}

	private void Start()
	{
		
	}

	void OnEnable()
	{
		_topBarPanel = FindObjectOfType<TopBarPanel>();
		if(_topBarPanel != null)
		{
			_topBarPanel.OnShowPause += HandleShow;
			_topBarPanel.OnHidePause += HandleHide;
		}
	}

	void OnDisable()
	{
		if(_topBarPanel != null)
		{
			_topBarPanel.OnShowPause -= HandleShow;
			_topBarPanel.OnHidePause -= HandleHide;
		}
	}

	void HandleShow()
	{
        // Disabling the CharacterController on the object tagged Player stops it from moving while
        // paused; HandleHide turns it back on.
        GameObject player = GameObject.FindGameObjectWithTag("Player");
        if (player != null)
        {
            CharacterController controller = player.GetComponent<CharacterController>();
            if (controller != null)
            {
                player.GetComponent<CharacterController>().enabled = false;
            }
        }
        Show(true);
	}

	void HandleHide()
	{
        GameObject player = GameObject.FindGameObjectWithTag("Player");
        if (player != null)
        {
            CharacterController controller = player.GetComponent<CharacterController>();
            if (controller != null)
            {
                player.GetComponent<CharacterController>().enabled = true;
            }
        }
        Hide(true);
	}
 
	protected override IEnumerator ShowAnimation()
	{
		// The shown position is anchored y 0. The coroutine waits the same 0.5 seconds as the
		// tween, so it ends when the slide does.
		CachedRectTransform.DOAnchorPosY(0, 0.5f).SetEase(Ease.InOutExpo);
		yield return new WaitForSeconds(0.5f);
	}

	protected override IEnumerator HideAnimation()
	{
		// The hidden position is one panel height along y; for example, 600 for a rect that is 600
		// units tall.
		CachedRectTransform.DOAnchorPosY(CachedRectTransform.rect.size.y, 0.5f).SetEase(Ease.InOutExpo);
		yield return new WaitForSeconds(0.5f);
	}

	protected override void ShowImmediate()
	{
		// The immediate versions jump to the same two positions without tweening and keep x
		// unchanged.
		CachedRectTransform.anchoredPosition = new Vector2(CachedRectTransform.anchoredPosition.x, 0);
	}

	protected override void HideImmediate()
	{
		CachedRectTransform.anchoredPosition = new Vector2(CachedRectTransform.anchoredPosition.x, CachedRectTransform.rect.size.y);
	}
	
	public void ActivateBestiary()
	{
		OnShowBestiary.SafeInvoke();
	}

	public void ActivateMixer()
	{
		OnShowMixer.SafeInvoke();
	}
	
	public void ActivateDrawing()
	{
		OnShowDrawing.SafeInvoke();
	}
	
	public void ActivateCloset()
	{
		OnShowCloset.SafeInvoke();
	}

	public void ShowInfoPanel()
	{
		OnShowInfo.SafeInvoke();
	}

	public void ShowSettingsPanel()
	{
		OnShowSettings.SafeInvoke();
	}

	public void LoadMainMenu()
	{
		if(_topBarPanel != null)
		{
			// Pause is deactivated on the top bar before the level load starts.
			_topBarPanel.DeactivatePause();
		}
		
        MonoSingleton<LoadingManager>.Instance.LoadLevel("MainMenu");
    }
}
