/*
 * completedCorrectly is kept in step with the icons and the label. Init clears both,
 * ShowCorrectFeedback turns on the tick with an empty message, and ShowWrongFeedback turns on the
 * cross with the localized text of locKey.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// An input of the registry with its right/wrong feedback
/// </summary>
public class TextField : MonoBehaviour
{
	public InputField field;
	public bool completedCorrectly;

	[SerializeField]
	private Text _feedbackLabel = null;
	[SerializeField]
	private GameObject _correctIcon = null;
	[SerializeField]
	private GameObject _wrongIcon = null;

	public void Init()
	{
		completedCorrectly = false;
		SetFeedback(false, false, string.Empty);
	}

	public void ShowCorrectFeedback()
	{
		completedCorrectly = true;
		SetFeedback(true, false, string.Empty);
	}

	public void ShowWrongFeedback(string locKey)
	{
		completedCorrectly = false;
		SetFeedback(false, true, ScriptLocalization.Get(locKey));
	}

	/// <summary>
	/// Each caller passes at most one of correct and wrong as true, so the two icons never show
	/// together.
	/// </summary>
	private void SetFeedback(bool correct, bool wrong, string message)
	{
		_correctIcon.SetActive(correct);
		_wrongIcon.SetActive(wrong);
		_feedbackLabel.text = message;
	}
}
