/*
 * Fades in a loading screen and loads a scene asynchronously while updating a progress slider.
 * Update loops a sprite animation independently of the load. After the load, the screen fades out
 * and the loading flag clears.
 */
using DG.Tweening;
using TelneRen.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using Gallanix.ServerComms;
using TelneRen.Utils;

public class LoadingPanel : PanelBase
{

	public Slider loadingSlider;
	public GameObject textHolder;

	public Image loadingAnimationImage;
    public List<Sprite> loadingAnimSpriteList;
    public float loadingAnimFrameDuration;

    bool loading;
	bool saveComplete;


	float loadingAnimTimer;
    int loadingAnimIndex;
	
    public void LoadLevel(string levelToLoad)
	{
		// A second request is ignored until the running coroutine finishes and resets loading.
		if (loading)
		{
			return;
		}

		loading = true;
		StartCoroutine(LoadLevelCoroutine(levelToLoad));
	}

    // Animates loading screen animation
    void Update()
	{
		loadingAnimTimer -= Time.deltaTime;

		if (loadingAnimTimer <= 0f)
		{
			loadingAnimationImage.sprite = loadingAnimSpriteList[loadingAnimIndex];

			// The index wraps around. With 4 sprites, index 3 goes back to 0.
			loadingAnimIndex = (loadingAnimIndex + 1) % loadingAnimSpriteList.Count;

			loadingAnimTimer = loadingAnimFrameDuration;
		}
	}

	IEnumerator LoadLevelCoroutine(string levelToLoad)
	{
		// Only scenes whose name contains "Level-" trigger a local save, and only when connected.
		if (levelToLoad.Contains("Level-"))
		{
			if (MonoSingleton<ConnectivityManager>.Instance.IsConnected())
			{
				MonoSingleton<SaveStateManager>.Instance.SaveLocally(true);
			}
		}

		Show(true);

		textHolder.SetActive(false);
		CachedCanvasGroup.alpha = 0f;
		CachedCanvasGroup.DOFade(1f, 0.5f);
		CachedCanvasGroup.blocksRaycasts = true;
		textHolder.SetActive(true);

		yield return new WaitForSeconds(0.5f);

		AsyncOperation async = SceneManager.LoadSceneAsync(levelToLoad, LoadSceneMode.Single);

		// Unity reports load progress up to about 0.9 before activation, so the loop exits just
		// under that and the slider is then forced to 1.
		while (async.progress <= 0.89f)
		{
			loadingSlider.value = async.progress;
			yield return null;
		}

		loadingSlider.value = 1f;

		// A realtime wait, so a changed Time.timeScale does not stretch or freeze this pause.
		yield return new WaitForSecondsRealtime(1f);

		CachedCanvasGroup.DOFade(0f, 0.5f);
		yield return new WaitForSeconds(0.5f);
		CachedCanvasGroup.alpha = 0f;
		CachedCanvasGroup.blocksRaycasts = false;

		loading = false;
	}
}
