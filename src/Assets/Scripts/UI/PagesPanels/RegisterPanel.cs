/*
 * Drives a two-step account registration form that works online, through ServerCommsManager
 * requests and their success or failure events, and offline, through LocalAccountManager and a
 * town list loaded from a bundled JSON resource. UpdateInfo resets the form and requests countries
 * and secret questions. The replies fill the dropdowns, and choices of country, state and city
 * then cascade into each other. Field checks write into two flag arrays, and
 * ActivateButtonIfCorrect enables each step's Next button only when all of its flags are true.
 * RegisterUser sends the collected values; the final step appears at once when offline, or on the
 * server's success event when online.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Gallanix.ServerComms;
using I2.Loc;
using TelneRen.UI;
using DG.Tweening;
using System;
using System.Linq;
using TelneRen.Utils;

public class RegisterPanel : PanelBase
{
    /// <summary>
    /// Game Object containing the input field to change the age.
    /// </summary>
    public Dropdown ageField;

    /// <summary>
    /// Game Object containing the input field to change the username.
    /// </summary>
    public InputField usernameField;

    /// <summary>
    /// Game Object containing the input field to change the password.
    /// </summary>
    public InputField passwordField;

    /// <summary>
    /// Game Object containing the input field to confirm the password.
    /// </summary>
    public InputField confirmField;

    public GameObject usernameError;

    public GameObject passwordError;

    public GameObject confirmError;

    public GameObject answerError;

    public Dropdown countriesDropdown;

    public Dropdown statesDropdown;
    
    public Dropdown citiesDropdown;

    public Dropdown schoolYearDropdown;

    public InputField cctField;

    public Sprite checkmark;

    public Sprite nonchecked;

    public Button[] genderButtons;

    public PanelBase firstStep;

    public PanelBase secondStep;

    public PanelBase finalStep;

    // The dropdown containing the questions.
    public Dropdown questionsDropdown;

    public InputField postalCodeInput;

    /// <summary>
    /// StateId of the chosen state, or -1 when none is chosen; it is sent at registration and used
    /// to request postal codes.
    /// </summary>
    private int selectedStateId = -1;

    /// <summary>
    /// Index into countryList, one less than the countries dropdown value because option 0 is a
    /// placeholder; it is negative when the placeholder is chosen.
    /// </summary>
    private int countryIndex;

    /// <summary>
    /// Index into the chosen country's States list, equal to the states dropdown value.
    /// </summary>
    private int stateIndex;

    private int cityId;

    private int questionIndex;

    public Text schoolInput;

    public InputField answerField;

    public GameObject backButton;

    public LoginPanel loginPanel;

    public Button step1NextButton;

    public Button step2NextButton;
        
    public Image emojiTokenImage;

    public TokenEmojiSelection tokenEmojiSelection;

    /// <summary>
    /// Holds "username" while a username check is pending, so GenericErrorEvent knows to flag the
    /// username field; it is emptied on success and on reset.
    /// </summary>
    private string service;

    /// <summary>
    /// Gender sent when no gender button has been pressed.
    /// </summary>
    private string gender = "m";

    /// <summary>
    /// Text of the selected city entry, or null when the selection is past the last option; it is
    /// sent as the town at registration.
    /// </summary>
    private string townName;

    /// <summary>
    /// Key into TokenEmojiManager.Instance.SpriteDict for the chosen avatar token.
    /// </summary>
    private int emojiTokenId;

    private List<DBCountry> countryList;
    private List<DBPostalCode> postalList;

    private List<DBSecretQuestion> questionList;

    /// <summary>
    /// 1 while the first step is shown and 2 on the second; Back uses it to choose what to do.
    /// </summary>
    private int step;

    /// <summary>
    /// Maps a state name to its municipality names; filled by LoadTownsCoroutine and read only for
    /// offline city lists.
    /// </summary>
    private Dictionary<string, List<string>> localTownDict;

    /// <summary>
    /// Step-one checks, in order: username free, password long enough, confirmation matches, answer
    /// entered.
    /// </summary>
    bool[] step1CorrectArr = new bool[4];

    /// <summary>
    /// Single step-two check: a gender button has been pressed.
    /// </summary>
    bool[] step2CorrectArr = new bool[1];


    /// <summary>
    /// Subscribes to every server reply this panel needs, and all failure events share
    /// GenericErrorEvent. OnDisable removes the same handlers, so the two lists must stay matched
    /// or a later enable would add handlers twice or leave stale ones.
    /// </summary>
    void OnEnable()
    {
        if (ServerCommsManager.Instance != null)
        {
            ServerCommsManager.Instance.OnValidateUserNameSuccess += OnValidateUsernameSuccess;
            ServerCommsManager.Instance.OnValidateUserNameFailed  += GenericErrorEvent;

            ServerCommsManager.Instance.OnRequestCountriesSuccess += OnRequestCountriesSuccess;
            ServerCommsManager.Instance.OnRequestCountriesFailed  += GenericErrorEvent;

            ServerCommsManager.Instance.OnRegisterUserSuccess += OnRegisterUserSuccess;
            ServerCommsManager.Instance.OnRegisterUserFailed  += GenericErrorEvent;

            ServerCommsManager.Instance.OnRequestQuestionsSuccess += OnRequestQuestionsSuccess;
            ServerCommsManager.Instance.OnRequestQuestionsFailed  += GenericErrorEvent;

            ServerCommsManager.Instance.OnRequestPostalCodesSuccess += OnRequestPostalCodeSuccess;
            ServerCommsManager.Instance.OnRequestPostalCodesFailed  += GenericErrorEvent;

            ServerCommsManager.Instance.OnRequestSchoolTypesSuccess += OnRequestSchoolTypesSuccess;
            ServerCommsManager.Instance.OnRequestSchoolTypesFailed  += GenericErrorEvent;
        }
        tokenEmojiSelection.OnEmojiSelected += HandleEmojiTokenSelection;
    }

    void OnDisable()
    {
        if (ServerCommsManager.Instance != null)
        {
            ServerCommsManager.Instance.OnValidateUserNameSuccess -= OnValidateUsernameSuccess;
            ServerCommsManager.Instance.OnValidateUserNameFailed  -= GenericErrorEvent;

            ServerCommsManager.Instance.OnRequestCountriesSuccess -= OnRequestCountriesSuccess;
            ServerCommsManager.Instance.OnRequestCountriesFailed  -= GenericErrorEvent;

            ServerCommsManager.Instance.OnRegisterUserSuccess -= OnRegisterUserSuccess;
            ServerCommsManager.Instance.OnRegisterUserFailed  -= GenericErrorEvent;

            ServerCommsManager.Instance.OnRequestQuestionsSuccess -= OnRequestQuestionsSuccess;
            ServerCommsManager.Instance.OnRequestQuestionsFailed  -= GenericErrorEvent;

            ServerCommsManager.Instance.OnRequestPostalCodesSuccess -= OnRequestPostalCodeSuccess;
            ServerCommsManager.Instance.OnRequestPostalCodesFailed  -= GenericErrorEvent;

            ServerCommsManager.Instance.OnRequestSchoolTypesSuccess -= OnRequestSchoolTypesSuccess;
            ServerCommsManager.Instance.OnRequestSchoolTypesFailed  -= GenericErrorEvent;
        }
        tokenEmojiSelection.OnEmojiSelected -= HandleEmojiTokenSelection;
    }

    /// <summary>
    /// Resets the whole form on each refresh. The country, state, city and answer controls stay
    /// locked until the server replies arrive.
    /// </summary>
    protected override void UpdateInfo()
    {
        base.UpdateInfo();

        // Offline towns are loaded only once, on the first refresh made without a connection.
        if (localTownDict == null && !ConnectivityManager.Instance.IsConnected())
        {
            LoadTowns();
        }

        step = 1;

        service = string.Empty;

        countriesDropdown.interactable = false;
        statesDropdown.interactable    = false;
        citiesDropdown.interactable    = false;
        answerField.interactable       = false;

        usernameError.SetActive(false);
        passwordError.SetActive(false);
        confirmError.SetActive(false);
        answerError.SetActive(false);

        firstStep.Show(true);
        // The first key of the sprite dictionary is the default avatar until the player picks
        // another.
        emojiTokenId = TokenEmojiManager.Instance.SpriteDict.Keys.ElementAt(0);
        emojiTokenImage.sprite = TokenEmojiManager.Instance.SpriteDict[emojiTokenId];
        tokenEmojiSelection.gameObject.SetActive(false);
        backButton.SetActive(true);

        postalList = null;

        step1NextButton.interactable = false;
        step2NextButton.interactable = false;

        // Clears InputFields found across the scene, not only the ones under this panel.
        InputField[] inputFields = FindObjectsOfType<InputField>();
        foreach (InputField field in inputFields)
        {
            field.text = string.Empty;
        }
        secondStep.Hide(false);
        finalStep.Hide(false);

        // Both requests are sent regardless of connectivity; their replies refill the country and
        // question dropdowns.
        ServerCommsManager.Instance.RequestCountries();
        ServerCommsManager.Instance.RequestQuestions();
    }

    /// <summary>
    /// The username is free: the pending check is cleared, the error is hidden and flag 0 is set.
    /// </summary>
    private void OnValidateUsernameSuccess(object sender, EventArgs args)
    {
        service = string.Empty;
        usernameError.SetActive(false);
        step1CorrectArr[0] = true;
        ActivateButtonIfCorrect( step1NextButton, step1CorrectArr);
    }


    /// <summary>
    /// Shared failure handler for every request. Only while a username check is pending does it
    /// mark the username invalid and re-evaluate the Next button; other failures are only logged.
    /// </summary>
    private void GenericErrorEvent(object sender, ResponseErrorArgs args)
    {	
        if(service == "username")
        {
            usernameError.SetActive(true);
            step1CorrectArr[0] = false;
            ActivateButtonIfCorrect(step1NextButton, step1CorrectArr);
        }
        Debug.Log("Error: " + args.ErrorCode + " Message: " + args.ErrorMessage);
    }

    /// <summary>
    /// Option 0 is a localized placeholder and each country follows at its list index plus one,
    /// which onCountryChanged relies on when it subtracts one.
    /// </summary>
    private void OnRequestCountriesSuccess(object sender, CountryArgs args)
    {
        countriesDropdown.ClearOptions();
        countriesDropdown.options.Add(new Dropdown.OptionData(ScriptLocalization.Get("REGISTRY/Registry/SELECT_A_COUNTRY")));

        foreach (DBCountry country in args.CountryList)
        {
            countriesDropdown.options.Add(new Dropdown.OptionData(country.Name));
        }
        countryList = args.CountryList;

        if (args.CountryList.Count > 0)
        {
            countryIndex = 0;
        }
        // Moving the value away and back makes the dropdown redraw its caption and fire its change
        // listener, which setting the same value would not do; with a single option the value
        // clamps to 0, so nothing changes.
        int currentValue = countriesDropdown.value;
        countriesDropdown.value += 1;
        countriesDropdown.value = currentValue;

        countriesDropdown.interactable = true;

    }
    
    /// <summary>
    /// Online, the name is checked through ValidateUserName and the reply comes later by event.
    /// Offline, it is checked against the local account dictionary and the same handlers are called
    /// directly, so both paths end in the same flag update.
    /// </summary>
    public void CheckUsername()
    {
        service = "username";
        if(ConnectivityManager.Instance.IsConnected())
        {
            ServerCommsManager.Instance.ValidateUserName(usernameField.text);
        }
        else
        {
            if (!LocalAccountManager.Instance.AccountDict.ContainsKey(usernameField.text))
            {
                OnValidateUsernameSuccess(this, new EventArgs());
            }
            else
            {
                GenericErrorEvent(this, new ResponseErrorArgs(-1, "Username already exists"));
            }
        }
    }

    /// <summary>
    /// Requires at least six characters, so a five-character password shows the error and clears
    /// flag 1. When the password is valid and a confirmation is already typed, the confirmation is
    /// checked again, so changing the password also updates flag 2.
    /// </summary>
    public void CheckPassword()
    {
        if(passwordField.text.Length < 6)
        {
            passwordError.SetActive(true);
            step1CorrectArr[1] = false;
        }
        else
        {
            passwordError.SetActive(false);
            step1CorrectArr[1] = true;

            if(!string.IsNullOrEmpty(confirmField.text))
            {
                CheckConfirmPassword();
            }
        }
        ActivateButtonIfCorrect(step1NextButton, step1CorrectArr);
    }

    /// <summary>
    /// Sets flag 2 from an exact, case-sensitive comparison of the two fields.
    /// </summary>
    public void CheckConfirmPassword()
    {
        if(passwordField.text.Equals(confirmField.text))
        {
            confirmError.SetActive(false);
            step1CorrectArr[2] = true;
        }
        else
        {
            confirmError.SetActive(true);
            step1CorrectArr[2] = false;
        }
        ActivateButtonIfCorrect(step1NextButton, step1CorrectArr);
    }

    /// <summary>
    /// Sets flag 3 once the answer has text; an empty answer leaves the flag as it was.
    /// </summary>
    public void OnSecretQuestionAnswerEdited(string answer)
    {
        if(!string.IsNullOrEmpty(answer))
        {
            step1CorrectArr[3] = true;
            ActivateButtonIfCorrect(step1NextButton, step1CorrectArr);
        }
    }

    /// <summary>
    /// Dropdown option 0 is the placeholder, so value 3 selects countryList[2]. Value 0 gives -1
    /// and resets both dependent dropdowns to locked placeholders.
    /// </summary>
    public void onCountryChanged(Dropdown target)
    {
        countryIndex = target.value - 1;
        if(countryIndex < 0)
        {
            statesDropdown.ClearOptions();
            statesDropdown.options.Add(new Dropdown.OptionData(ScriptLocalization.Get("REGISTRY/Registry/SELECT_A_COUNTRY")));
            statesDropdown.interactable = false;
            statesDropdown.value = 0;
            statesDropdown.RefreshShownValue();

            citiesDropdown.ClearOptions();
            citiesDropdown.options.Add(new Dropdown.OptionData(ScriptLocalization.Get("REGISTRY/Registry/SELECT_A_STATE")));
            citiesDropdown.interactable = false;
            citiesDropdown.value = 0;
            citiesDropdown.RefreshShownValue();
            return;
        }

        // A country with states lists them, selects the first and loads its cities by calling
        // onStateChanged directly. A country without states falls back to the locked placeholders.
        statesDropdown.ClearOptions();
        if (countryList[countryIndex].States.Count > 0)
        {
            statesDropdown.interactable = true;

            foreach (DBState state in countryList[countryIndex].States)
            {
                statesDropdown.options.Add(new Dropdown.OptionData(state.Name));
            }
            statesDropdown.value = 0;
            statesDropdown.RefreshShownValue();
            onStateChanged(statesDropdown);
        }
        else
        {
            statesDropdown.options.Add(new Dropdown.OptionData(ScriptLocalization.Get("REGISTRY/Registry/SELECT_A_COUNTRY")));
            statesDropdown.interactable = false;
            statesDropdown.value = 0;
            statesDropdown.RefreshShownValue();

            citiesDropdown.ClearOptions();
            citiesDropdown.options.Add(new Dropdown.OptionData(ScriptLocalization.Get("REGISTRY/Registry/SELECT_A_STATE")));
            citiesDropdown.interactable = false;
            citiesDropdown.value = 0;
            citiesDropdown.RefreshShownValue();
        }


    }

    /// <summary>
    /// Looks up the chosen state's id. Any failure in the lookup, such as a list not yet loaded or
    /// an index out of range, leaves selectedStateId at -1 and skips loading cities.
    /// </summary>
    public void onStateChanged(Dropdown target)
    {
        stateIndex = target.value;
        Debug.Log("StateIndex: " + stateIndex);
        selectedStateId = -1;
        bool exceptionOccurred = false;
        try
        {
            selectedStateId = countryList[countryIndex].States[stateIndex].StateId;
            Debug.Log("Selected State Id: " + selectedStateId);
        }
        catch
        {
            exceptionOccurred = true;
        }

        if (!exceptionOccurred)
        {
            // Online, cities come from a postal-code request by state id, with -1 for the postal
            // code, and are filled in OnRequestPostalCodeSuccess.
            if (ConnectivityManager.Instance.IsConnected())
            {
                ServerCommsManager.Instance.RequestPostalCodes(-1, selectedStateId);
            }
            else
            {
                // Offline, cities come from localTownDict keyed by the state's name. A state
                // missing from it, or a dictionary not yet loaded, leaves the cities locked.
                citiesDropdown.ClearOptions();
                string selectedState = countryList[countryIndex].States[stateIndex].Name;

                if(localTownDict != null && localTownDict.ContainsKey(selectedState))
                {
                    foreach(string town in localTownDict[selectedState])
                    {
                        citiesDropdown.options.Add(new Dropdown.OptionData(town));
                    }
                    int currentValue = citiesDropdown.value;
                    citiesDropdown.value += 1;
                    citiesDropdown.value = currentValue;
                    // townName is taken from the current selection here, before the player changes
                    // the city.
                    onTownChanged(currentValue);
                    citiesDropdown.interactable = true;
                }
                else
                {
                    citiesDropdown.interactable = false;
                }
            }
        }
    }

    /// <summary>
    /// Takes a dropdown index; an index past the last option gives null, for example index 5 when
    /// there are 5 options.
    /// </summary>
    public void onTownChanged(int townId)
    {
        townName = townId < citiesDropdown.options.Count ? citiesDropdown.options[townId].text : null;
    }

    public void onQuestionChanged(Dropdown target)
    {
        questionIndex = target.value;
    }

    /// <summary>
    /// Stores the gender code as given; it touches neither the buttons nor the step-two flag.
    /// </summary>
    public void ChangeGender(string gender)
    {
        this.gender = gender;

    }

    /// <summary>
    /// Shows the checkmark on the pressed button and the empty mark on the others, by swapping the
    /// sprite of each button's child named "Image". It then sets the step-two flag.
    /// </summary>
    public void OnChangeGenderClick(Button sender)
    {
        for(int i = 0; i < genderButtons.Length; i++)
        {
            if (sender == genderButtons[i])
            {
                genderButtons[i].transform.Find("Image").GetComponent<Image>().sprite = checkmark;
            }
            else
            {
                genderButtons[i].transform.Find("Image").GetComponent<Image>().sprite = nonchecked;
            }
        }
        step2CorrectArr[0] = true;
        ActivateButtonIfCorrect( step2NextButton, step2CorrectArr);
    }
    /// <summary>
    /// Gathers the form and registers online through the server or offline through
    /// LocalAccountManager. Online, the final step appears in OnRegisterUserSuccess; offline, it
    /// appears right after the local call.
    /// </summary>
    public void RegisterUser()
    {
        // An empty school code is sent as null, not as an empty string.
        string cctValue = null;
        if(cctField.text.Length > 0)
        {
            cctValue = cctField.text;
        }
        
        string currentLanguageKey = LocalizationManager.CurrentLanguageCode;

        // The last school-year option is sent as -1: with five options, value 4 gives -1 and value
        // 2 gives 2.
        int schoolyearIndex = (schoolYearDropdown.value >= schoolYearDropdown.options.Count - 1) ? -1 : schoolYearDropdown.value;
        // Sends -1 when no country list has arrived or the placeholder is chosen.
        int countryId = (countryList == null || countryIndex < 0) ? -1 : countryList[countryIndex].CountryId;
        if(ConnectivityManager.Instance.IsConnected())
        {
            // Age is the dropdown index plus six, so index 0 means 6 and index 4 means 10. The
            // question id is read from questionList at the index chosen in the questions dropdown.
            ServerCommsManager.Instance.RegisterUser(
                usernameField.text, 
                gender, 
                (ageField.value + 6), 
                passwordField.text, 
                questionList[questionIndex].QuestionId, 
                answerField.text, 
                countryId, 
                selectedStateId, 
                null, 
                null, 
                -1, 
                currentLanguageKey, 
                DateTime.Now, 
                cctValue, 
                townName, 
                emojiTokenId, 
                schoolyearIndex, 
                null);
        }
        else
        {
            // Same values as the server call, without the timestamp, which this overload does not
            // take.
            LocalAccountManager.Instance.RegisterUser(
                usernameField.text, 
                gender, 
                (ageField.value + 6), 
                passwordField.text, 
                questionList[questionIndex].QuestionId, 
                answerField.text, 
                countryId, 
                selectedStateId, 
                null, 
                null, 
                -1, 
                currentLanguageKey, 
                cctValue, 
                townName, 
                emojiTokenId, 
                schoolyearIndex);
            secondStep.Hide();
            finalStep.Show();
            backButton.SetActive(false);
        }
    }

    /// <summary>
    /// Moves to the final step only if the second step is still on screen. It then stores the
    /// username, password and server-assigned user id through LocalAccountManager.AddUser.
    /// </summary>
    private void OnRegisterUserSuccess(object sender, RegisterUserArgs args)
    {
        if(secondStep.gameObject.activeInHierarchy)
        {
            secondStep.Hide();
            finalStep.Show();
            backButton.SetActive(false);
        }
        LocalAccountManager.Instance.AddUser(usernameField.text, passwordField.text, args.UserId);
    }

    /// <summary>
    /// Asks the server for school types once the code has at least three characters; shorter codes
    /// send nothing.
    /// </summary>
    public void CheckCCT()
    {
        if(cctField.text.Length >= 3)
        {
            ServerCommsManager.Instance.RequestSchoolTypes(cctField.text);
        }
    }

    /// <summary>
    /// Labels come from localization keys built from each question id, so id 3 reads
    /// "SecretQuestions/SQ_3". There is no placeholder option, so the dropdown index indexes
    /// questionList directly.
    /// </summary>
    private void OnRequestQuestionsSuccess(object sender, SecretQuestionsArgs args)
    {
        questionsDropdown.ClearOptions();

        foreach (DBSecretQuestion question in args.QuestionList)
        {
            string sqLocalizedKey = "SecretQuestions/SQ_"+question.QuestionId;
            string localizedQuestion = ScriptLocalization.Get(sqLocalizedKey);
            
            questionsDropdown.options.Add(new Dropdown.OptionData(localizedQuestion));
        }
        questionList = args.QuestionList;

        int currentValue = questionsDropdown.value;
        questionsDropdown.value += 1;
        questionsDropdown.value = currentValue;
        questionIndex = 0;

        answerField.interactable = true;
    }

    /// <summary>
    /// Sends the typed postal code, parsed as an integer, with -1 for the state.
    /// </summary>
    public void CheckPostalCode()
    {
        if(postalCodeInput.text.Length > 0)
        {
            ServerCommsManager.Instance.RequestPostalCodes(int.Parse(postalCodeInput.text), -1);
        }
    }

    /// <summary>
    /// Replies to both the state-based and the postal-code requests arrive here. The city list is
    /// replaced by the reply's municipality names, and townName is set from the selection.
    /// </summary>
    private void OnRequestPostalCodeSuccess(object sender, PostalCodeArgs args)
    {
        citiesDropdown.ClearOptions();

        foreach (DBPostalCode postalCode in args.PostalCodeList)
        {
            citiesDropdown.options.Add(new Dropdown.OptionData(postalCode.MunicipalityName));
        }
        postalList = args.PostalCodeList;

        stateIndex = 0;
        cityId = 0;

        int currentValue = citiesDropdown.value;
        citiesDropdown.value += 1;
        citiesDropdown.value = currentValue;
        onTownChanged(currentValue);

        citiesDropdown.interactable = true;

    }


    /// <summary>
    /// Shows the name of the first school in the reply; a null or empty list leaves the text
    /// unchanged.
    /// </summary>
    private void OnRequestSchoolTypesSuccess(object sender, SchoolTypeArgs args)
    {
        Debug.Log(args.SchoolTypeList.Count);
        List<DBSchoolType> schoolTypeList = args.SchoolTypeList;
        if(schoolTypeList != null && schoolTypeList.Count > 0)
        {
            Debug.Log(args.SchoolTypeList[0].SchoolName);
            schoolInput.text = args.SchoolTypeList[0].SchoolName;
        }
    }

    /// <summary>
    /// Checks only that every InputField under the first step has text. Each empty field turns on
    /// the error that matches its parent object's name, and parents with other names show nothing.
    /// The panel moves to step 2 only when every field is filled.
    /// </summary>
    public void GoToSecondStep()
    {
        InputField[] inputFields = firstStep.GetComponentsInChildren<InputField>();
        bool allFilled = true;
        for(int i = 0; i < inputFields.Length; i++)
        {
            if(inputFields[i].text.Equals(string.Empty))
            {
                allFilled = false;
                string name = inputFields[i].transform.parent.name;
                switch(name)
                {
                    case "Username Field":
                        usernameError.SetActive(true);
                    break;
                    case "Password Field":
                        passwordError.SetActive(true);
                    break;
                    case "Confirm Password Field":
                        confirmError.SetActive(true);
                    break;
                    case "Answer Field":
                        answerError.SetActive(true);
                    break;
                }
            }
        }

        if(allFilled)
        {
            firstStep.Hide();
            secondStep.Show();
            step = 2;
        }
    }

    /// <summary>
    /// On step 1, asks for confirmation before leaving for the login panel; on step 2, returns to
    /// step 1. Any other step value does nothing.
    /// </summary>
    public void Back()
    {
        if(step == 1)
        {
            PopupManager.Instance.ShowDialogue(ScriptLocalization.Get("UI/Registry/CLOSE_WARNING"), ReturnToLogin);
        }
        else if (step == 2)
        {
            firstStep.Show();
            secondStep.Hide();
            step = 1;
        }
    }

    public void ShowTokenEmojiSelection()
    {
        tokenEmojiSelection.gameObject.SetActive(true);
    }

    /// <summary>
    /// Called by tokenEmojiSelection's event; updates both the id sent at registration and the
    /// preview sprite.
    /// </summary>
    public void HandleEmojiTokenSelection(int emojiId, Sprite emojiSprite)
    {
        emojiTokenId = emojiId;
        emojiTokenImage.sprite = emojiSprite;
    }

    private void ReturnToLogin()
    {
        loginPanel.Show();
        Hide();
    }

    /// <summary>
    /// Enables the button only when every flag is true; {true, true, false, true} leaves step one's
    /// Next disabled.
    /// </summary>
    private void ActivateButtonIfCorrect(Button button, bool[] correctArr)
    {
        bool allCorrect = true;
        for(int i = 0; i < correctArr.Length; i++)
        {
            if(!correctArr[i])
            {
                allCorrect = false;
                break;
            }
        }
        
        if(allCorrect)
        {
            button.interactable = true;
        }
        else
        {
            button.interactable = false;
        }
    }

    /// <summary>
    /// Load towns from local storage.
    /// </summary>
    private void LoadTowns()
    {
        StartCoroutine( LoadTownsCoroutine() );
    }

    /// <summary>
    /// Load the JSON using a Coroutine.
    /// </summary>
    private IEnumerator LoadTownsCoroutine()
    {
        // The dictionary is assigned before parsing, so UpdateInfo sees it as non-null and does
        // not start a second load while this one runs.
        localTownDict = new Dictionary<string, List<string>>();

        // Load JSON info.
        var townNodeJson = TelneRen.SimpleJSON.JSONNode.Parse(Resources.Load<TextAsset>("DB/towntypes_lookup").text);

        // Each entry pairs a state name ("d_estado") with a municipality ("municipio"). Entries
        // are grouped by state, keeping the file order.
        var townArrJson = townNodeJson["towntypes_lookup"].AsArray;
        for (int i = 0; i < townArrJson.Count; i++)
        {
            // Obtain state from local file.
            string state = townArrJson[i]["d_estado"];
            // Register if state already exists.
            if (localTownDict.ContainsKey(state))
            {
                localTownDict[state].Add(townArrJson[i]["municipio"]);
            }
            // Register new state.
            else
            {
                localTownDict.Add(state, new List<string> { townArrJson[i]["municipio"] });
            }

            // Yields one frame every 20 entries (at i = 0, 20, 40 and so on) to spread a large
            // file over many frames, so offline city lists can be incomplete until the load
            // finishes.
            if(i%20==0)
            {
                Debug.Log("Progress: " + i);
                yield return null;
            }
        }
    }
}
