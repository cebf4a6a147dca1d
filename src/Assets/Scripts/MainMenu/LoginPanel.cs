/*
 * Validates the username and password, then logs in online through ServerCommsManager.GetSession
 * or offline against LocalAccountManager, and finally loads StartScreen. loggingIn blocks repeat
 * requests while an online request is pending and is cleared on success and on error. On an online
 * success the credentials are recorded locally with the server user ID. Local save data replaces
 * the server state only if it is newer. Error codes 200–299 become localized alerts.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TelneRen.UI;
using Gallanix.ServerComms;
using TelneRen.Utils;

/// <summary>
/// Script that handles authorization for login and registration panels.
/// Checks is login are valid and calls login on the server.
/// </summary>
public class LoginPanel : PanelBase
{
	public GameObject usernameError;
	public GameObject passwordError;

	public InputField usernameField;
	public InputField passwordField;

	public Button loginButton;

	public ForgotPasswordPanel forgotPasswordPanel;

	private bool loggingIn;

	bool[] loginCheck = new bool[2];

	protected override void Init()
	{
		MusicManager.Instance.PlayMusic(EMusic.IntroMusic);

		// Intro music plays on Init and again every time the panel starts showing.
		OnShowStarted += PlayMusic;

		PlayerPrefs.SetInt("Volume", 1);
		MonoSingleton<ConnectivityManager>.Instance.CheckConnectivity();
	}

	private void PlayMusic()
	{
		Debug.Log("Playing intro music");
		MusicManager.Instance.PlayMusic(EMusic.IntroMusic);
	}

	void OnEnable()
	{
		// The null check lets the panel enable without a comms manager present.
		if(MonoSingleton<ServerCommsManager>.Instance != null)
		{
			MonoSingleton<ServerCommsManager>.Instance.OnGetSessionSuccess += OnGetSessionSuccess;
			MonoSingleton<ServerCommsManager>.Instance.OnGetSessionFailed += GenericErrorEvent;
		}
	}


	void OnDisable()
	{
		if (MonoSingleton<ServerCommsManager>.Instance != null)
		{
			MonoSingleton<ServerCommsManager>.Instance.OnGetSessionSuccess -= OnGetSessionSuccess;
			MonoSingleton<ServerCommsManager>.Instance.OnGetSessionFailed -= GenericErrorEvent;
		}
	}

	/// <summary>
	///Send Login request to Game API
	/// </summary>
	public void Login()
	{
		// Ignores presses while an online request is still waiting for its success or failure
		// event.
		if (loggingIn)
		{
			return;
		}

		if (string.IsNullOrEmpty(usernameField.text))
		{
			MonoSingleton<PopupManager>.Instance.ShowAlert(I2.Loc.ScriptLocalization.Get("UI/Login/ENTER_USERNAME"));
			return;
		}

		if (string.IsNullOrEmpty(passwordField.text))
		{
			MonoSingleton<PopupManager>.Instance.ShowAlert(I2.Loc.ScriptLocalization.Get("UI/Login/ENTER_PASSWORD"));
			return;
		}

		passwordError.SetActive(false);

		// Online login ends asynchronously in OnGetSessionSuccess or GenericErrorEvent.
		if (MonoSingleton<ConnectivityManager>.Instance.IsConnected())
		{
			loggingIn = true;
			MonoSingleton<ServerCommsManager>.Instance.GetSession(usernameField.text, passwordField.text);
		}
		else
		{
			// Offline login only works for a username already stored by LocalAccountManager, for
			// example from an earlier online login.
			if (!MonoSingleton<LocalAccountManager>.Instance.UserIdExists(usernameField.text))
			{
				MonoSingleton<PopupManager>.Instance.ShowAlert(I2.Loc.ScriptLocalization.Get("ErrorMessages/ERR_203_OFFLINE"));
				loggingIn = false;
				return;
			}
			else if (MonoSingleton<LocalAccountManager>.Instance.CheckUserLogin(usernameField.text, passwordField.text))
			{
				LocalAccountManager.AccountData accountData = MonoSingleton<LocalAccountManager>.Instance.GetUserAccount(usernameField.text);

				Debug.Log("Success Logged: " + accountData.userId);

				MonoSingleton<SaveStateManager>.Instance.LoadLocally(accountData.userId);

				// Fills in a missing user name and corrects a mismatched user ID in the loaded
				// session from the account record, and mirrors both into PlayerDataManager.
				if (string.IsNullOrEmpty(MonoSingleton<SaveStateManager>.Instance.PlayerSessionData.userName))
				{
					MonoSingleton<SaveStateManager>.Instance.PlayerSessionData.userName = accountData.userName;
					MonoSingleton<PlayerDataManager>.Instance.userName = accountData.userName;
				}

				if(MonoSingleton<SaveStateManager>.Instance.PlayerSessionData.userId != accountData.userId)
				{
					MonoSingleton<SaveStateManager>.Instance.PlayerSessionData.userId = accountData.userId;
					MonoSingleton<PlayerDataManager>.Instance.userId = accountData.userId;
				}


				MonoSingleton<LoadingManager>.Instance.LoadLevel("StartScreen");

				Hide(true);
				loggingIn = false;
			}
			else
			{
				// A wrong offline password goes through the same handler as server errors, so code
				// 204 shows the ERR_204 alert.
				GenericErrorEvent(this, new ResponseErrorArgs(204, "Password is incorrect"));
			}
		}
	}

	/// <summary>
	/// Logs in using player prefs data.
	/// </summary>
	/// <param name="username"></param>
	/// <param name="password"></param>
	public void AutoLogIn(string username, string password)
	{
		// Filling the fields and calling Login means auto-login passes the same checks as a manual
		// login.
		usernameField.text = username;
		passwordField.text = password;

		Debug.Log("username = " + usernameField.text);

		Login();
	}

	public void ShowForgotPassword()
	{
		// The forgot-password flow needs a connection; offline it only shows an alert.
		if (!MonoSingleton<ConnectivityManager>.Instance.IsConnected())
		{
			MonoSingleton<PopupManager>.Instance.ShowAlert(I2.Loc.ScriptLocalization.Get("ErrorMessages/ERR_500_OFFLINE"));
			return;
		}

		Hide(true);
		forgotPasswordPanel.Show(true);
	}

	private void OnGetSessionSuccess(object sender, SessionArgs args)
	{
		// Storing the server user ID with the credentials is what enables the later offline check
		// in Login.
		MonoSingleton<LocalAccountManager>.Instance.AddUser(usernameField.text, passwordField.text, args.UserData.UserId);
		Debug.Log("Success Logged: " + args.UserData.UserId);

		// Load saved game state according to server or local save
		if (PlayerPrefs.HasKey("gallanix.savestate." + args.UserData.UserId)) {
			SaveStateManager.SessionData savedSessionData = JsonUtility.FromJson<SaveStateManager.SessionData>(PlayerPrefs.GetString("gallanix.savestate." + args.UserData.UserId));
			// The newer save wins. If the local lastSaveTime is greater than the server time,
			// local data loads; on a tie the server data is used.
			if (savedSessionData.lastSaveTime > args.LastServerSaveTime) {
				Debug.Log("Local session was more recent, using local data");
				MonoSingleton<SaveStateManager>.Instance.LoadLocally(args.UserData.UserId);
			} else {
				Debug.Log("Server session was more recent, using server data");
				// Set game data according to server info
				MonoSingleton<SaveStateManager>.Instance.SetStateFromSessionArgs(args);
			}
		} else {
			Debug.Log("Local data not found, using server data");
			// Set game data according to server info
			MonoSingleton<SaveStateManager>.Instance.SetStateFromSessionArgs(args);
		}

		// Load Main Menu
		MonoSingleton<LoadingManager>.Instance.LoadLevel("StartScreen");
		loggingIn = false;

		Hide(true);
	}

	/// <summary>
	/// Generic error event
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="args"></param>
	private void GenericErrorEvent(object sender, ResponseErrorArgs args) {
		loggingIn = false;
		// 203 maps to ERR_203 and 204 to ERR_204. Any other code in range, such as 250, maps to
		// ERR_200. Codes outside 200–299 are only logged.
		if (args.ErrorCode >= 200 && args.ErrorCode < 300) {
			// Login Errors
			string alertText;
			switch (args.ErrorCode) {
				case 203:
					alertText = I2.Loc.ScriptLocalization.Get("ErrorMessages/ERR_203");
					break;
				case 204:
					alertText = I2.Loc.ScriptLocalization.Get("ErrorMessages/ERR_204");
					break;
				default:
					alertText = I2.Loc.ScriptLocalization.Get("ErrorMessages/ERR_200");
					break;
			}
			MonoSingleton<PopupManager>.Instance.ShowAlert(alertText);
		}
		Debug.Log("Error: " + args.ErrorCode + " Message: " + args.ErrorMessage);
	}
}
