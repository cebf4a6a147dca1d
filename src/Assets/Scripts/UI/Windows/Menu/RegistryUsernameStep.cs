/*
 * Checks on each edit whether the typed username is free and enables the next button only when it
 * is. With a connection it asks the server and waits for the validation events. Offline it looks
 * the name up among local accounts and calls the same two handlers directly, so both paths end in
 * UsernameIsFree or UsernameIsInUse.
 */
using Gallanix.ServerComms;
using TelneRen.Utils;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Manages registry preferences
/// </summary>
public class RegistryUsernameStep : MonoBehaviour
{
	//---------------------------------------------------------------------------//
	// PUBLIC VARIABLES
	//---------------------------------------------------------------------------//

	#region PUBLIC VARIABLES

	[SerializeField]
	private Button _nextButton = null;
	[SerializeField]
	private TextField _usernameField = null;

	/// <summary>
	/// Localization key passed to ShowWrongFeedback when the name is taken.
	/// </summary>
	[SerializeField]
	private string _userTakenLKey;

	#endregion // PUBLIC VARIABLES

	//---------------------------------------------------------------------------//
	// PRIVATE VARIABLES
	//---------------------------------------------------------------------------//

	#region PRIVATE VARIABLES

	[SerializeField]
	private GameObject _nextRegistryStep;

	#endregion // PRIVATE VARIABLES

	//---------------------------------------------------------------------------//
	// SYSTEM METHODS
	//---------------------------------------------------------------------------//

	#region SYSTEM METHODS

	private void Awake()
	{
		_usernameField.field.onValueChanged.AddListener((string a) => OnUsernameInputCahnged(_usernameField.field));
		_usernameField.Init();
		// Next stays off until a check reports the name free.
		_nextButton.interactable = false;
	}

	private void OnEnable()
	{
		if (MonoSingleton<ServerCommsManager>.Instance != null)
		{
			MonoSingleton<ServerCommsManager>.Instance.OnValidateUserNameSuccess +=
				UsernameIsFree;
			MonoSingleton<ServerCommsManager>.Instance.OnValidateUserNameFailed +=
				UsernameIsInUse;
		}
	}

	private void OnDisable()
	{
		if (MonoSingleton<ServerCommsManager>.Instance != null)
		{
			MonoSingleton<ServerCommsManager>.Instance.OnValidateUserNameSuccess -=
				UsernameIsFree;
			MonoSingleton<ServerCommsManager>.Instance.OnValidateUserNameFailed -=
				UsernameIsInUse;
		}
	}

	public void ResetStep()
	{
		_usernameField.field.text = string.Empty;
		_usernameField.Init();
	}
	#endregion // SYSTEM METHODS

	//---------------------------------------------------------------------------//
	// HELPER METHODS
	//---------------------------------------------------------------------------//

	private void OnUsernameInputCahnged(InputField input)
	{
		// Each edit clears earlier feedback and disables next, so the previous result is gone
		// before the new check. A name needs three or more characters, such as 'abc', before any
		// check runs.
		_usernameField.Init();
		_nextButton.interactable = false;
		if (input.text.Length > 2)
		{
			CheckUsername(input.text);
		}
	}

	private void CheckUsername(string username)
    {
        // Online, the answer arrives later through the events attached in OnEnable; offline, it is
        // decided at once.
        if (MonoSingleton<ConnectivityManager>.Instance.IsConnected())
        {
            MonoSingleton<ServerCommsManager>.Instance.ValidateUserName(username);
        }
        else
        {
            // Offline, a name is taken when AccountDict holds it as a key. A ResponseErrorArgs is
            // built here so one handler signature serves both paths.
            if (!MonoSingleton<LocalAccountManager>.Instance.AccountDict.ContainsKey(username))
			{
				UsernameIsFree(this, new System.EventArgs());
			}
			else
			{
				UsernameIsInUse(this, new ResponseErrorArgs(-1, "Username already exists"));
			}
        }
    }
	#region DELEGATE METHODS

	private void UsernameIsFree(object sender, System.EventArgs args)
	{
		// Both handlers ignore their arguments; only which one runs decides the feedback and the
		// button.
		_usernameField.ShowCorrectFeedback();
		_nextButton.interactable = true;
	}

	private void UsernameIsInUse(object sender, ResponseErrorArgs args)
	{
		_usernameField.ShowWrongFeedback(_userTakenLKey);
		_nextButton.interactable = false;
	}
	#endregion // DELEGATE METHODS

	//---------------------------------------------------------------------------//
	// PUBLIC METHODS
	//---------------------------------------------------------------------------//

	#region PUBLIC METHODS

	public string GetUsername()
	{
		return _usernameField.field.text;
	}

	public void NextRegistryStep()
	{
		_nextRegistryStep.SetActive(true);
		gameObject.SetActive(false);
	}
	#endregion // PUBLIC METHODS
}
