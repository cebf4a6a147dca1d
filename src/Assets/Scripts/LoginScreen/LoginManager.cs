/*
 * Sends the username and password fields to ServerCommsManager.GetSession. It listens for the
 * session result only while enabled, applying a successful session to SaveStateManager or logging
 * the error code and message.
 */
using UnityEngine;
using UnityEngine.UI;
using Gallanix.ServerComms;
using TelneRen.Utils;

public class LoginManager : MonoBehaviour {

	public InputField usernameField;
	public InputField passwordField;

	void OnEnable() {
		MonoSingleton<ServerCommsManager>.Instance.OnGetSessionSuccess += OnGetSessionSuccess;
		MonoSingleton<ServerCommsManager>.Instance.OnGetSessionFailed += GenericErrorEvent;
	}


	/// <summary>
	/// Unsubscribes here so the manager keeps no handlers on a disabled component.
	/// </summary>
	void OnDisable() {
		MonoSingleton<ServerCommsManager>.Instance.OnGetSessionSuccess -= OnGetSessionSuccess;
		MonoSingleton<ServerCommsManager>.Instance.OnGetSessionFailed -= GenericErrorEvent;
	}

	public void Login()
	{
		MonoSingleton<ServerCommsManager>.Instance.GetSession(usernameField.text, passwordField.text);
	}

	private void OnGetSessionSuccess(object sender, SessionArgs args)
	{
		MonoSingleton<SaveStateManager>.Instance.SetStateFromSessionArgs(args);
		Debug.Log("Success Logged: " + args.UserData.UserId);
	}

	private void GenericErrorEvent(object sender, ResponseErrorArgs args)
	{
		Debug.Log("Error: " + args.ErrorCode + " Message: " + args.ErrorMessage);
	}
}
