/*
 * Coordinates the registry wizard. `ResetRegistry` returns every step to its start state and shows
 * only the username step. `RegisterUser` collects the values from each step, then either sends
 * them to the server when connected or stores them locally and shows the offline success panel. A
 * later server success shows the online panel and records the credentials locally with the
 * server's user id, and `AutoLogIn` hands those credentials to the login panel.
 */
using TelneRen.Utils;
using UnityEngine;
using System;

using Gallanix.ServerComms;

public class RegistryManager : MonoBehaviour
{
    [SerializeField]
    private LoginPanel _logInPanel;

    [SerializeField]
    private RegistryUsernameStep _username;
    [SerializeField]
    private RegistryPasswordStep _password;
    [SerializeField]
    private RegistryQuestionStep _question;
    [SerializeField]
    private RegistryEmojiStep _emoji;
    [SerializeField]
    private RegistryGradeStep _grade;
    [SerializeField]
    private RegistryAgeStep _age;
    [SerializeField]
    private RegistryGenderStep _gender;
    [SerializeField]
    private RegistryCountryStep _country;
    [SerializeField]
    private RegistryStateStep _state;
    [SerializeField]
    private RegistryMunicipalatyStep _city;
    [SerializeField]
    private RegistryCctStep _cct;
    [SerializeField]
    private GameObject _registrySeuccessOnline;
    [SerializeField]
    private GameObject _registrySeuccessOfline;

    private void OnEnable()
    {
        // Subscription happens only if the singleton exists when this enables; registration
        // results raised at other times are not handled.
        if (MonoSingleton<ServerCommsManager>.Instance != null)
        {
            MonoSingleton<ServerCommsManager>.Instance.OnRegisterUserSuccess += OnRegisterUserSuccess;
            MonoSingleton<ServerCommsManager>.Instance.OnRegisterUserFailed += GenericErrorEvent;
        }
    }

    private void OnDisable()
    {
        if (MonoSingleton<ServerCommsManager>.Instance != null)
        {
            MonoSingleton<ServerCommsManager>.Instance.OnRegisterUserSuccess -= OnRegisterUserSuccess;
            MonoSingleton<ServerCommsManager>.Instance.OnRegisterUserFailed -= GenericErrorEvent;
        }
    }

    public void ResetRegistry()
    {
        _username.ResetStep();
        // Only the username step is left active; every other step and both success panels are
        // hidden.
        _username.gameObject.SetActive(true);
        _password.ResetStep();
        _password.gameObject.SetActive(false);
        _question.ResetStep();
        _question.gameObject.SetActive(false);
        _grade.ResetStep();
        _grade.gameObject.SetActive(false);
        _age.ResetStep();
        _age.gameObject.SetActive(false);
        _gender.ResetStep();
        _gender.gameObject.SetActive(false);
        _country.ResetStep();
        _country.gameObject.SetActive(false);
        _state.ResetStep();
        _state.gameObject.SetActive(false);
        _city.ResetStep();
        _city.gameObject.SetActive(false);
        _emoji.gameObject.SetActive(false);
        _emoji.ResetStep();
        _cct.ResetStep();
        _cct.gameObject.SetActive(false);
        _registrySeuccessOnline.SetActive(false);
        _registrySeuccessOfline.SetActive(false);
    }

    /// <summary>
    /// Only logs the failure; no panel is shown and no step is changed.
    /// </summary>
    private void GenericErrorEvent(object sender, ResponseErrorArgs args)
    {
        Debug.Log("Error: " + args.ErrorCode + " Message: " + args.ErrorMessage);
    }

    public void RegisterUser()
    {
        string cct = _cct.GetCct();
        // The language code comes from I2 Localization's current language.
        string languageCode = I2.Loc.LocalizationManager.CurrentLanguageCode;

        if (MonoSingleton<ConnectivityManager>.Instance.IsConnected())
        {
            // Online registration is asynchronous: nothing is shown here, and the outcome arrives
            // through `OnRegisterUserSuccess` or `GenericErrorEvent`.
            MonoSingleton<ServerCommsManager>.Instance.RegisterUser(_username.GetUsername(), _gender.GetGender(), _age.GetAge(), _password.GetPasssword(), _question.GetQuestionID(), _question.GetAnswer(), _country.GetCountryID(), _state.GetStateID(),
                null, null, -1, languageCode, DateTime.Now, cct, _city.GetCity(), _emoji.GetEmojiID(), _grade.GetGrade(), null);
        }
        else
        {
            // The offline path takes no DateTime argument and shows the offline success panel
            // immediately, without waiting for any callback.
            MonoSingleton<LocalAccountManager>.Instance.RegisterUser(_username.GetUsername(), _gender.GetGender(), _age.GetAge(), _password.GetPasssword(), _question.GetQuestionID(), _question.GetAnswer(), _country.GetCountryID(), _state.GetStateID(),
                null, null, -1, languageCode,  cct, _city.GetCity(), _emoji.GetEmojiID(), _grade.GetGrade());
           
            _registrySeuccessOfline.SetActive(true);
        }
    }

    void OnRegisterUserSuccess(object sender, RegisterUserArgs args)
    {
        _registrySeuccessOnline.SetActive(true);

        // `args.UserId` is the id returned by the server, stored alongside the username and
        // password entered in the wizard.
        MonoSingleton<LocalAccountManager>.Instance.AddUser(_username.GetUsername(),
           _password.GetPasssword(), args.UserId);
    }

    public void AutoLogIn()
    {
        _logInPanel.AutoLogIn(_username.GetUsername(), _password.GetPasssword());
    }
}
