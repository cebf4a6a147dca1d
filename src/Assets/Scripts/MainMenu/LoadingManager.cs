using TelneRen.Utils;
using UnityEngine;

/// <summary>
/// Loads scenes behind the loading screen, which it keeps across scene loads
/// </summary>
public class LoadingManager : MonoSingleton<LoadingManager>
{
	private LoadingPanel loadingPanel;
	private LoadingPanel LoadingPanel
	{
		get
		{
			if (loadingPanel == null)
			{
				GameObject screen = Instantiate(Resources.Load<GameObject>("UI/LoadingScreen"));
				screen.transform.SetParent(transform);
				loadingPanel = screen.GetComponentInChildren<LoadingPanel>();
			}
			return loadingPanel;
		}
	}

	public override void Init()
	{
		base.Init();
		DontDestroyOnLoad(gameObject);
	}

	public void LoadLevel(string levelToLoad)
	{
		LoadingPanel.LoadLevel(levelToLoad);
	}
}
