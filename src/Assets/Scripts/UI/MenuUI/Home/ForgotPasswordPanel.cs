/*
 * Runs password recovery in two sections. The username section sends the username and a chosen
 * emoji token to the server. On success it lists the returned answers in a dropdown and compares
 * the player's choice, ignoring case, with the answer sent back. A match switches to the restore
 * section, where the password fields are checked as the player types and the recover button is
 * enabled only when both checks pass. Success of RecoverEnd hides this panel and shows the login
 * panel, and failures from these calls go to one handler that alerts only for 5xx codes.
 */
using Gallanix.ServerComms;
using TelneRen.UI;
using TelneRen.Utils;
using I2.Loc;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ForgotPasswordPanel : PanelBase
{
    public Text questionLabel;
    public Dropdown answersDropdown;

    public GameObject answersHolder;

    public Button checkUsernameButton;
    public Button validateButton;
    public Button recoverButton;

    public GameObject wrongChoice;

    public InputField usernameField;
    public InputField passwordField;
    public InputField confirmPasswordField;

    public GameObject passwordError;
    public GameObject confirmationPasswordError;

    //Two sections
    public GameObject usernameValidationSection;
    public GameObject restorePasswordSection;

    public Image emojiTokenImage;
    public TokenEmojiSelection tokenEmojiSelection;
    public LoginPanel loginPanel;

    private int questionId;
    private string userQuestionAnswer;
    private int userQuestionId;

    private int emojiTokenId;

    /// <summary>
    /// Validity of the new password and of its confirmation, in that order. Both start true, and
    /// ActivateButtonIfCorrect enables recoverButton only when every entry is true.
    /// </summary>
    private bool[] step1CorrectArr = { true, true };

    /// <summary>
    /// Subscribes to the recovery results and question-request failures, then requests the question
    /// list. OnDisable removes the same handlers.
    /// </summary>
    private void OnEnable()
    {
        if (MonoSingleton<ServerCommsManager>.Instance != null)
        {
            MonoSingleton<ServerCommsManager>.Instance.OnRecoverBeginSuccess += OnRecoverBeginSuccess;
            MonoSingleton<ServerCommsManager>.Instance.OnRecoverBeginFailed += GenericErrorEvent;

            MonoSingleton<ServerCommsManager>.Instance.OnRecoverEndSuccess += OnRecoverEndSuccess;
            MonoSingleton<ServerCommsManager>.Instance.OnRecoverEndFailed += GenericErrorEvent;

            MonoSingleton<ServerCommsManager>.Instance.OnRequestQuestionsFailed += GenericErrorEvent;

            MonoSingleton<ServerCommsManager>.Instance.RequestQuestions();
        }

        tokenEmojiSelection.OnEmojiSelected += HandleEmojiTokenSelection;
    }

    private void OnDisable()
    {
        if (MonoSingleton<ServerCommsManager>.Instance != null)
        {
            MonoSingleton<ServerCommsManager>.Instance.OnRecoverBeginSuccess -= OnRecoverBeginSuccess;
            MonoSingleton<ServerCommsManager>.Instance.OnRecoverBeginFailed -= GenericErrorEvent;

            MonoSingleton<ServerCommsManager>.Instance.OnRecoverEndSuccess -= OnRecoverEndSuccess;
            MonoSingleton<ServerCommsManager>.Instance.OnRecoverEndFailed -= GenericErrorEvent;

            MonoSingleton<ServerCommsManager>.Instance.OnRequestQuestionsFailed -= GenericErrorEvent;
        }

        tokenEmojiSelection.OnEmojiSelected -= HandleEmojiTokenSelection;
    }

    /// <summary>
    /// Resets the panel to the username section with errors hidden, the answer area closed and the
    /// check button shown. It selects the first key enumerated from the token emoji sprite
    /// dictionary as the default token.
    /// </summary>
    protected override void UpdateInfo()
    {
        base.UpdateInfo();

        passwordError.SetActive(false);
        confirmationPasswordError.SetActive(false);

        usernameValidationSection.SetActive(true);
        restorePasswordSection.SetActive(false);

        answersHolder.SetActive(false);
        checkUsernameButton.gameObject.SetActive(true);
        validateButton.gameObject.SetActive(false);

        emojiTokenId = MonoSingleton<TokenEmojiManager>.Instance.SpriteDict.Keys.ElementAt(0);
        emojiTokenImage.sprite = MonoSingleton<TokenEmojiManager>.Instance.SpriteDict[emojiTokenId];

        tokenEmojiSelection.gameObject.SetActive(false);

        MonoSingleton<ServerCommsManager>.Instance.RequestQuestions();
    }

    /// <summary>
    /// Stores the question id and expected answer for ValidateSecretQuestion, rebuilds the dropdown
    /// from the answer list, and swaps the check button for the validate button.
    /// </summary>
    private void OnRecoverBeginSuccess(object sender, RecoverBeginArgs args)
    {
        userQuestionId = args.SecretQuestionId;
        userQuestionAnswer = args.SecretAnswer;
        questionLabel.text = ScriptLocalization.Get($"SecretQuestions/SQ_{userQuestionId}");
        // Clearing first keeps answers from an earlier request out of the list; RefreshShownValue
        // then updates the visible caption.
        answersDropdown.options.Clear();

        foreach (var answer in args.AnswerList)
        {
            answersDropdown.options.Add(new Dropdown.OptionData(answer));
        }
        answersDropdown.RefreshShownValue();

        checkUsernameButton.gameObject.SetActive(false);
        validateButton.gameObject.SetActive(true);
        answersHolder.SetActive(true);
    }

    private void GenericErrorEvent(object sender, ResponseErrorArgs args)
    {
        // Only codes 500 to 599 show an alert. Codes 501, 502 and 505 have their own messages, and
        // any other, such as 503, falls back to ERR_500. Codes outside the range, such as 404, are
        // only logged.
        if (args.ErrorCode >= 500 && args.ErrorCode < 600)
        {
            var errorMessage = "";
            switch (args.ErrorCode)
            {
                case 501:
                    errorMessage = ScriptLocalization.Get("ErrorMessages/ERR_501");
                    break;
                case 502:
                    errorMessage = ScriptLocalization.Get("ErrorMessages/ERR_502");
                    break;
                case 505:
                    errorMessage = ScriptLocalization.Get("ErrorMessages/ERR_505");
                    break;
                default:
                    errorMessage = ScriptLocalization.Get("ErrorMessages/ERR_500");
                    break;
            }
            MonoSingleton<PopupManager>.Instance.ShowAlert(errorMessage);
        }
        Debug.Log($"Error: {args.ErrorCode } Message: {args.ErrorMessage}");
    }

    /// <summary>
    /// A password shorter than six characters, such as one of five, sets entry 0 to false. A long
    /// enough password rechecks the confirmation only when that field is not empty, so an earlier
    /// mismatch is updated after the password is edited.
    /// </summary>
    public void CheckPassword()
    {
        if (passwordField.text.Length < 6)
        {
            passwordError.SetActive(true);
            step1CorrectArr[0] = false;
        }
        else
        {
            passwordError.SetActive(false);
            step1CorrectArr[0] = true;
            if (!string.IsNullOrEmpty(confirmPasswordField.text))
                CheckConfirmPassword();
        }
        ActivateButtonIfCorrect(recoverButton, step1CorrectArr);
    }

    /// <summary>
    /// Compares the two fields exactly, including case, then sets entry 1 and re-evaluates the
    /// recover button.
    /// </summary>
    public void CheckConfirmPassword()
    {
        if (passwordField.text.Equals(confirmPasswordField.text))
        {
            confirmationPasswordError.SetActive(false);
            step1CorrectArr[1] = true;
        }
        else
        {
            confirmationPasswordError.SetActive(true);
            step1CorrectArr[1] = false;
        }
        ActivateButtonIfCorrect(recoverButton, step1CorrectArr);
    }

    private void OnRecoverEndSuccess(object sender, EventArgs args)
    {
        Debug.Log("Show a confirmation screen!");
        Hide();
        loginPanel.Show(true);
    }

    /// <summary>
    /// An empty username shows an alert and sends nothing. Otherwise the result arrives through
    /// OnRecoverBeginSuccess or GenericErrorEvent.
    /// </summary>
    public void StartProcess()
    {
        if (string.IsNullOrEmpty(usernameField.text))
        {
            MonoSingleton<PopupManager>.Instance.ShowAlert(ScriptLocalization.Get("ErrorMessages/ERR_500_NO_USERNAME"));
        }
        else
        {
            MonoSingleton<ServerCommsManager>.Instance.RecoverBegin(usernameField.text, emojiTokenId);
        }
    }

    public void RecoverPassword()
    {
        Debug.Log("Recover Password");
        // Sends the text of the currently selected dropdown answer along with the new password.
        // The result arrives through OnRecoverEndSuccess or GenericErrorEvent.
        MonoSingleton<ServerCommsManager>.Instance.RecoverEnd(usernameField.text, userQuestionId, answersDropdown.options[answersDropdown.value].text, passwordField.text);
    }

    /// <summary>
    /// Stops at the first false entry; an empty array leaves the button enabled.
    /// </summary>
    private void ActivateButtonIfCorrect(Button button, bool[] correctArr)
    {
        for (int i = 0; i < correctArr.Length; i++)
        {
            if (correctArr[i] == false)
            {
                button.interactable = false;
                return;
            }
        }
        button.interactable = true;
    }

    public void ShowTokenEmojiSelection()
    {
        tokenEmojiSelection.gameObject.SetActive(true);
    }

    public void ValidateSecretQuestion()
    {
        // A compare result other than 0 means the answers differ; with ignoreCase, "Blue" matches
        // "blue".
        if (string.Compare(answersDropdown.options[answersDropdown.value].text, userQuestionAnswer, ignoreCase: true) != 0)
        {
            MonoSingleton<PopupManager>.Instance.ShowAlert(ScriptLocalization.Get("UI/Recovery/WRONG_INFO"));
        }
        else
        {
            usernameValidationSection.SetActive(false);
            restorePasswordSection.SetActive(true);
        }
    }

    public void HandleEmojiTokenSelection(int emojiId, Sprite emojiSprite)
    {
        emojiTokenId = emojiId;
        emojiTokenImage.sprite = emojiSprite;
    }
}
