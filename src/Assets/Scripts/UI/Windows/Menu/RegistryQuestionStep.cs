/*
 * Drives the secret-question step. The question list is requested from the server in Start, and
 * when it arrives its ids become localized dropdown entries. The received list is kept in the same
 * order as the options, so the dropdown index picks the question id. The next button turns on once
 * the answer has two or more characters.
 */
using System.Collections.Generic;
using Gallanix.ServerComms;
using I2.Loc;
using TelneRen.Extensions;
using TelneRen.Utils;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Manages registry preferences
/// </summary>
public class RegistryQuestionStep : MonoBehaviour
{
	//---------------------------------------------------------------------------//
	// PUBLIC VARIABLES
	//---------------------------------------------------------------------------//

	#region PUBLIC VARIABLES
	[SerializeField]
	private Button _nextButton = null;
	[SerializeField]
	private Dropdown _questionsDropdown = null;
	[SerializeField]
	private TextField _answerField = null;

	[SerializeField]
	private string _wrongAnswerLKey;
	#endregion // PUBLIC VARIABLES

	//---------------------------------------------------------------------------//
	// PRIVATE VARIABLES
	//---------------------------------------------------------------------------//

	#region PRIVATE VARIABLES

	[SerializeField]
	private GameObject _lastRegistryStep;
	[SerializeField]
	private GameObject _nextRegistryStep;

	/// <summary>
	/// questionIndex points into questionList and mirrors the dropdown value; questionList stays
	/// null until the server reply arrives.
	/// </summary>
	private int questionIndex = 0;
	private List<DBSecretQuestion> questionList = null;
	#endregion // PRIVATE VARIABLES

	//---------------------------------------------------------------------------//
	// SYSTEM METHODS
	//---------------------------------------------------------------------------//

	#region SYSTEM METHODS

	private void Awake()
	{
		_answerField.field.onValueChanged.AddListener((string a) => OnAnswerInputCahnged(_answerField.field));
		_answerField.Init();
		// Next stays disabled until an answer is typed.
		_nextButton.interactable = false;
	}

	private void Start()
	{
		// OnEnable runs before Start on the first activation, so the success handler is already
		// attached when this request goes out.
		MonoSingleton<ServerCommsManager>.Instance.RequestQuestions();
	}

	private void OnEnable()
	{
		if (MonoSingleton<ServerCommsManager>.Instance != null)
		{
			MonoSingleton<ServerCommsManager>.Instance.OnRequestQuestionsSuccess +=
				OnRequestQuestionsSuccess;
		}
	}

	private void OnDisable()
	{
		if (MonoSingleton<ServerCommsManager>.Instance != null)
		{
			MonoSingleton<ServerCommsManager>.Instance.OnRequestQuestionsSuccess -=
				OnRequestQuestionsSuccess;
		}
	}

	public void ResetStep()
	{
		_questionsDropdown.value = 0;
		_answerField.field.text = string.Empty;
		_answerField.Init();
	}
	#endregion // SYSTEM METHODS

	//---------------------------------------------------------------------------//
	// HELPER METHODS
	//---------------------------------------------------------------------------//

	#region HELPER METHODS

	private void OnAnswerInputCahnged(InputField input)
	{
		// Each change first resets the feedback and the button; an answer of at least two
		// characters, such as 'ok', turns them back on.
		_answerField.Init();
		_nextButton.interactable = false;
		if (input.text.Length > 1)
		{
			_nextButton.interactable = true;
			_answerField.ShowCorrectFeedback();
		}
	}
	#endregion // HELPER METHODS

	//---------------------------------------------------------------------------//
	// DELEGATE METHODS
	//---------------------------------------------------------------------------//

	#region DELEGATE METHODS

	private void OnRequestQuestionsSuccess(object sender, SecretQuestionsArgs args)
	{
		_questionsDropdown.ClearOptions();
		foreach (DBSecretQuestion question in args.QuestionList)
		{

			// The text comes from the localization table under SecretQuestions/SQ_ followed by the
			// id; for example, id 3 reads SecretQuestions/SQ_3.
			string q = ScriptLocalization.Get("SecretQuestions/SQ_" + question.QuestionId);
			_questionsDropdown.options.Add(new Dropdown.OptionData()
			{
				text = q
			});
		}
		questionList = args.QuestionList;
		// Bumping the value and restoring it makes the dropdown redraw its caption for the new
		// options; questionIndex is then reset to the first entry.
		int currentValue = _questionsDropdown.value;
		_questionsDropdown.value++;
		_questionsDropdown.value = currentValue;
		questionIndex = 0;
	}
	#endregion // DELEGATE METHODS

	//---------------------------------------------------------------------------//
	// PUBLIC METHODS
	//---------------------------------------------------------------------------//

	#region PUBLIC METHODS
	public void onQuestionChanged(Dropdown target)
	{
		questionIndex = target.value;
	}

	public int GetQuestionID()
	{
		// Only valid after questions have been received and while questionIndex is inside the
		// list.
		return questionList[questionIndex].QuestionId;
	}

	public string GetAnswer()
	{
		return _answerField.field.text;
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
