/*
 * Handles the main menu buttons. Each Show method looks up its panel on first use, caches it, and
 * calls HandleShow only if a panel was found. Home music starts one second after enabling. LogOut
 * asks for confirmation, then saves, removes the tagged UI object and loads the Login scene.
 */
using UnityEngine;
using TelneRen.UI;
using Gallanix.BattleSystem;
using TelneRen.Utils;

/// <summary>
/// Class that controls when menu buttons are clicked
/// </summary>
public class MainMenuPanel : MonoBehaviour
{
	private BestiaryPanel _bestiary;
	private MojiMixPanel _mojiMix;
	private ClosetPanel _closet;
	private Drawing _drawing;
	private InfoPanel _info;
	private SettingsPanel _settings;

	void OnEnable()
	{
		// Invoke finds the method by its name string, so renaming StartMusic breaks this call.
		Invoke("StartMusic", 1f);
	}

	void StartMusic()
	{
		MusicManager.Instance.PlayMusic(EMusic.HomeMusic);
	}

	public void ShowMojiMix()
	{
		if (_mojiMix == null)
		{
			// Lookup happens only while the cache is empty, so later clicks reuse the found panel.
			_mojiMix = FindObjectOfType<MojiMixPanel>();
		}

		if (_mojiMix != null)
		{
			_mojiMix.HandleShow();
		}
	}

	public void ShowBestiary()
	{
		if (_bestiary == null)
		{
			_bestiary = FindObjectOfType<BestiaryPanel>();
		}

		if (_bestiary != null)
		{
			_bestiary.HandleShow();
		}
	}

	public void ShowCloset()
	{
		if (_closet == null)
		{
			_closet = FindObjectOfType<ClosetPanel>();
		}

		if (_closet != null)
		{
			_closet.HandleShow();
		}
	}

	public void ShowDrawing()
	{
		if (_drawing == null)
		{
			_drawing = FindObjectOfType<Drawing>();
		}

		if (_drawing != null)
		{
			_drawing.HandleShow();
		}
	}

	public void LoadMenu()
	{
		MonoSingleton<LoadingManager>.Instance.LoadLevel("MainMenu");
	}

	public void ShowInfo()
	{
		if(_info == null)
		{
			// Unlike the other lookups, this one searches by the "TutoPanel" tag. Such an object
			// must exist before GetComponent is called on it.
			_info = GameObject.FindGameObjectWithTag("TutoPanel").GetComponent<InfoPanel>();
		}

		if(_info != null)
		{
			_info.HandleShow();
		}
	}

	public void ShowSettings()
	{
		if (_settings == null)
		{
			_settings = FindObjectOfType<SettingsPanel>();
		}

		if (_settings != null)
		{
			_settings.HandleShow();
		}
	}

	/// <summary>
	/// Asks for confirmation, then saves and returns to the login screen
	/// </summary>
	public void LogOut()
	{
		// LoadLoginScreen runs only if the dialogue is confirmed; the cancel callback is null.
		MonoSingleton<PopupManager>.Instance.ShowDialogue(I2.Loc.ScriptLocalization.Get("UI/MainMenu/LOGOUT_WARNING"),
			LoadLoginScreen, null);

	}

	private void LoadLoginScreen()
	{
		// Save local data if offline, otherwise just ignore local changes and save whats on the server
		if (MonoSingleton<ConnectivityManager>.Instance.IsConnected())
		{
			MonoSingleton<SaveStateManager>.Instance.SaveToServer();
			MonoSingleton<SaveStateManager>.Instance.SaveLocally(false);
		} else {
			MonoSingleton<SaveStateManager>.Instance.SaveLocally(true);
		}

		// Looked up by the tag spelled exactly "PersinstantUI"; if nothing carries it, nothing is
		// destroyed.
		GameObject persistantUI = GameObject.FindWithTag("PersinstantUI");

		if (persistantUI != null)
		{
			Destroy(persistantUI);
		}

		MonoSingleton<LoadingManager>.Instance.LoadLevel("Login");
	}
}
