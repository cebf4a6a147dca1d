/*
 * Validates the password and confirmation fields of the registration flow and enables the next
 * button only when both TextFields report completedCorrectly. Listeners set in Awake give live
 * feedback while typing and stricter feedback when editing ends; a password is long enough at four
 * or more characters. Changing the password re-runs the confirmation check so the match state
 * stays current.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Manages registry preferences
/// </summary>
public class RegistryPasswordStep : MonoBehaviour
{
	//---------------------------------------------------------------------------//
	// PUBLIC VARIABLES
	//---------------------------------------------------------------------------//

	#region PUBLIC VARIABLES

	[SerializeField]
	private Button _nextButton = null;
	[SerializeField]
	private TextField _passwordField = null;
	[SerializeField]
	private TextField _confirmPasswordField = null;

	/// <summary>
	/// Localization keys passed to ShowWrongFeedback, one for a too-short password and one for a
	/// mismatch.
	/// </summary>
	[SerializeField]
	private string _passwordToShortLKey;
	[SerializeField]
	private string _passwordDoNotMatchLKey;
	#endregion // PUBLIC VARIABLES

	//---------------------------------------------------------------------------//
	// PRIVATE VARIABLES
	//---------------------------------------------------------------------------//

	#region PRIVATE VARIABLES

	[SerializeField]
	private GameObject _lastRegistryStep;
	[SerializeField]
	private GameObject _nextRegistryStep;
	#endregion // PRIVATE VARIABLES

	//---------------------------------------------------------------------------//
	// SYSTEM METHODS
	//---------------------------------------------------------------------------//

	#region SYSTEM METHODS

	private void Awake()
	{
		// Each lambda ignores the passed string and reads the field itself. Init is called after
		// wiring so both fields start reset.
		_passwordField.field.onValueChanged.AddListener((string a) => OnPasswordInputCahnged(_passwordField.field));
		_passwordField.field.onEndEdit.AddListener((string a) => OnPasswordInputEnd(_passwordField.field));
		_passwordField.Init();

		_confirmPasswordField.field.onValueChanged.AddListener((string a) => OnConfirmPasswordInputChanged(_confirmPasswordField.field));
		_confirmPasswordField.field.onEndEdit.AddListener((string a) => OnConfirmPasswordInputEnd(_confirmPasswordField.field));
		_confirmPasswordField.Init();
	}

	private void OnEnable()
	{
		// Re-evaluates an already typed password when the step is shown again, then sets the next
		// button.
		OnPasswordInputCahnged(_passwordField.field);
		CheckIfComplete();
	}

	public void ResetStep()
	{
		_passwordField.field.text = string.Empty;
		_passwordField.Init();
		_confirmPasswordField.field.text = string.Empty;
		_confirmPasswordField.Init();
	}
	#endregion // SYSTEM METHODS

	//---------------------------------------------------------------------------//
	// HELPER METHODS
	//---------------------------------------------------------------------------//

	#region HELPER METHODS

	private void CheckIfComplete()
	{
		_nextButton.interactable = _passwordField.completedCorrectly && _confirmPasswordField.completedCorrectly;
	}

	private void OnPasswordInputCahnged(InputField input)
	{
		// Clearing the password also resets the confirmation field, since nothing is left to
		// match.
		if (input.text.Length == 0)
		{
			_passwordField.Init();
			_confirmPasswordField.Init();
			CheckIfComplete();
		}
		else
		{
			// While typing, only the correct mark is shown, from four characters up; the too-short
			// message waits for OnPasswordInputEnd. For example, 'abcd' is marked and 'abc' is
			// left as it was.
			if (input.text.ToCharArray().Length > 3)
			{
				_passwordField.ShowCorrectFeedback();
			}
			// A confirmation that is already typed is checked again against the new password.
			if (_confirmPasswordField.field.text.Length > 0)
			{
				OnConfirmPasswordInputChanged(_confirmPasswordField.field);
			}
			CheckIfComplete();
		}
	}

	private void OnPasswordInputEnd(InputField input)
	{
		if (input.text.Length == 0)
		{
			_passwordField.Init();
			_confirmPasswordField.Init();
		}
		else
		{
			if (input.text.ToCharArray().Length > 3)
			{
				_passwordField.ShowCorrectFeedback();
			}
			else
			{
				_passwordField.ShowWrongFeedback(_passwordToShortLKey);
			}
		}
	}

	private void OnConfirmPasswordInputChanged(InputField input)
	{
		// An empty confirmation or an empty password resets the field, and the next button is left
		// as it is on this path.
		if (input.text.Length == 0 || _passwordField.field.text.Length == 0)
		{
			_confirmPasswordField.Init();
		}
		else
		{
			if (input.text == _passwordField.field.text)
			{
				_confirmPasswordField.ShowCorrectFeedback();
			}
			else
			{
				// A mismatch is flagged only once the confirmation has four or more characters, so
				// a short partial entry is simply reset.
				if (input.text.Length > 3)
				{
					_confirmPasswordField.ShowWrongFeedback(_passwordDoNotMatchLKey);
				}
				else
				{
					_confirmPasswordField.Init();
				}
			}
			CheckIfComplete();
		}
	}

	private void OnConfirmPasswordInputEnd(InputField input)
	{
		// On leaving the field, any non-empty mismatch is flagged, whatever its length.
		if (input.text.Length > 0 && input.text != _passwordField.field.text)
		{
			_confirmPasswordField.ShowWrongFeedback(_passwordDoNotMatchLKey);
		}
	}
	#endregion // HELPER METHODS

	//---------------------------------------------------------------------------//
	// PUBLIC METHODS
	//---------------------------------------------------------------------------//

	#region PUBLIC METHODS

	public string GetPasssword()
	{
		return _passwordField.field.text;
	}

	public void LastRegistryStep()
	{
		_lastRegistryStep.SetActive(true);
		gameObject.SetActive(false);
	}

	public void NextRegistryStep()
	{
		_nextRegistryStep.SetActive(true);
		gameObject.SetActive(false);
	}
	#endregion // PUBLIC METHODS
}
