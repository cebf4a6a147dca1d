// The "Login" scene. The login panel (shown), the registration wizard (RegistryManager and its 11 steps),
// the older two-page RegisterPanel, the password recovery panel, the no-internet notice, and the starter that wakes
// the local accounts and the lab's managers. Music, connectivity, server comms, popups and loading come on first use.
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

public static partial class SceneParts
{
    [SceneBuilder("Login")]
    public static void Login()
    {
        // The account starter is a root object with no parent, created ahead of the canvas and
        // every panel.
        Go("LocalAccountManagerStarter", null, typeof(LocalAccountManagerStarter));
        var canvas = Canvas("Canvas").transform;

        // All the windows are created before the login page is wired, because the login buttons'
        // lambdas and forgotPasswordPanel refer to them.
        var login = Panel("LoginPanel", canvas).gameObject.AddComponent<LoginPanel>();
        // The wizard root is a full-screen 1280 x 720 rect; RegistrySteps adds each step page and
        // both end pages under it.
        var registry = Ui("Registry", canvas, 0f, 0f, 1280f, 720f).gameObject.AddComponent<RegistryManager>();
        var register = HiddenPanel<RegisterPanel>("RegisterPanel", canvas);
        var forgot = HiddenPanel<ForgotPasswordPanel>("ForgotPasswordPanel", canvas);
        var noInternet = Ui("NoInternet", canvas, 0f, 320f, 600f, 60f);
        // CheckInternetConnection goes on the same object as the notice's CanvasGroup, which has
        // already been passed through Hidden.
        Hidden(noInternet.gameObject.AddComponent<CanvasGroup>()).gameObject.AddComponent<CheckInternetConnection>();
        Label("Text", noInternet, "Sin conexión a internet", 0f, 0f, 600f);

        Label("Title", login.transform, "Iniciar sesión", 0f, 250f);
        login.usernameField = Input("Username", login.transform, 0f, 150f);
        // Both error labels start empty and inactive; no text is set for them here.
        login.usernameError = Inactive(Label("UsernameError", login.transform, "", 300f, 150f).gameObject);
        login.passwordField = Input("Password", login.transform, 0f, 80f);
        login.passwordError = Inactive(Label("PasswordError", login.transform, "", 300f, 80f).gameObject);
        login.loginButton = Button("LoginButton", login.transform, "Entrar", login.Login, 0f, 0f);
        login.forgotPasswordPanel = forgot;
        Button("ForgotPasswordButton", login.transform, "Olvidé mi contraseña", login.ShowForgotPassword, 0f, -80f);
        // The three click listeners run in the order they were added: the wizard root is
        // activated, then ResetRegistry runs on it, then the login panel hides.
        var open = Button("RegisterButton", login.transform, "Registrarme", () => registry.gameObject.SetActive(true), 0f, -160f);
        open.onClick.AddListener(registry.ResetRegistry);
        open.onClick.AddListener(() => login.Hide(true));
        // The older form opens through its own Show(true) rather than SetActive, and the login
        // panel hides after it.
        var openOld = Button("RegisterPanelButton", login.transform, "Registro (formulario)", () => register.Show(true), 0f, -240f);
        openOld.onClick.AddListener(() => login.Hide(true));
        // The ConnectivityIcon sits on the Image's own object and swaps that Image between the
        // online and offline sprites.
        var icon = Image("ConnectivityIcon", login.transform, 560f, 300f, 60f, 60f).gameObject.AddComponent<ConnectivityIcon>();
        icon.connectivityIcon = icon.GetComponent<Image>();
        icon.connectedSprite = Resources.Load<Sprite>("UI/Connectivity/Online");
        icon.notConnectedSprite = Resources.Load<Sprite>("UI/Connectivity/Offline");

        // Both registration windows are filled while still active; each wizard step is deactivated
        // as Step creates it.
        RegistrySteps(registry, login);
        RegisterForm(register, login);
        // The registration windows are closed until opened, so they hear no server replies meant for others.
        Inactive(registry.gameObject);
        Inactive(register.gameObject);
        // The recovery panel is filled last and is not passed through Inactive here.
        ForgotPassword(forgot, login);
    }

    // The wizard: Username -> Password -> Question -> Emoji -> Grade -> Age -> Gender -> Country -> State -> City -> CCT,
    // each step a page with Next and Back; the CCT step's Next (or Country's, for a country without states) registers.
    static void RegistrySteps(RegistryManager registry, LoginPanel login)
    {
        var r = registry.transform;
        var username = Step<RegistryUsernameStep>("UsernameStep", r, "Elige tu nombre de usuario");
        var password = Step<RegistryPasswordStep>("PasswordStep", r, "Elige tu contraseña");
        var question = Step<RegistryQuestionStep>("QuestionStep", r, "Tu pregunta secreta");
        var emoji = Step<RegistryEmojiStep>("EmojiStep", r, "Elige tu emoji");
        var grade = Step<RegistryGradeStep>("GradeStep", r, "¿En qué grado estás?");
        var age = Step<RegistryAgeStep>("AgeStep", r, "¿Cuántos años tienes?");
        var gender = Step<RegistryGenderStep>("GenderStep", r, "¿Eres niño o niña?");
        var country = Step<RegistryCountryStep>("CountryStep", r, "¿En qué país vives?");
        var state = Step<RegistryStateStep>("StateStep", r, "¿En qué estado?");
        var city = Step<RegistryMunicipalatyStep>("CityStep", r, "¿En qué municipio?");
        var cct = Step<RegistryCctStep>("CctStep", r, "La clave de tu escuela (CCT)");
        // The array fixes the wizard order by index: 0 is username and 10 is cct, and the loop
        // below links neighbours by that index.
        GameObject[] order = { username.gameObject, password.gameObject, question.gameObject, emoji.gameObject, grade.gameObject, age.gameObject,
            gender.gameObject, country.gameObject, state.gameObject, city.gameObject, cct.gameObject };
        // Each step from index 1 gets its predecessor as Back, and all but the last get a
        // successor as Next. For i = 1 (password), last = username and next = question. For i = 10
        // (cct), last = city and no next is set. The first MonoBehaviour on each step object is
        // treated as the step component.
        for (int i = 1; i < order.Length; i++)
        {
            Set(order[i].GetComponents<MonoBehaviour>()[0], "_lastRegistryStep", order[i - 1]);
            if (i < order.Length - 1)
            {
                Set(order[i].GetComponents<MonoBehaviour>()[0], "_nextRegistryStep", order[i + 1]);
            }
        }
        // Username is index 0, so the loop skips it. Its next link is set here, and it gets no
        // _lastRegistryStep; its Back returns to the login panel instead.
        Set(username, "_nextRegistryStep", password.gameObject);

        Set(username, "_usernameField", TextField("NewUsername", username.transform, 0f, 100f));
        Set(username, "_userTakenLKey", "REGISTRY/Registry/USERNAME_TAKEN");
        // Username's Next is built by hand rather than through Nav, and is stored as its
        // _nextButton.
        Set(username, "_nextButton", Button("Next", username.transform, "Siguiente", username.NextRegistryStep, 200f, -250f));
        // Back from the first step shows the login panel, then deactivates the whole wizard root.
        var close = Button("Back", username.transform, "Atrás", () => login.Show(true), -200f, -250f);
        close.onClick.AddListener(() => registry.gameObject.SetActive(false));

        Set(password, "_passwordField", TextField("NewPassword", password.transform, 0f, 100f));
        Set(password, "_confirmPasswordField", TextField("ConfirmPassword", password.transform, 0f, 0f));
        Set(password, "_passwordToShortLKey", "REGISTRY/Registry/PASSWORD_TOO_SHORT");
        Set(password, "_passwordDoNotMatchLKey", "REGISTRY/Registry/PASSWORDS_DO_NOT_MATCH");
        Nav(password, password.LastRegistryStep, password.NextRegistryStep);

        var questions = Dropdown("Questions", question.transform, 0f, 100f, 600f);
        // The listener ignores the selected index and passes the dropdown itself to the step.
        questions.onValueChanged.AddListener(i => question.onQuestionChanged(questions));
        Set(question, "_questionsDropdown", questions);
        Set(question, "_answerField", TextField("Answer", question.transform, 0f, 0f));
        Set(question, "_wrongAnswerLKey", "REGISTRY/Registry/WRONG_ANSWER");
        Nav(question, question.LastRegistryStep, question.NextRegistryStep);

        Set(emoji, "_emojiTokenImage", Image("Emoji", emoji.transform, 0f, 100f));
        Button("ChooseEmoji", emoji.transform, "Cambiar", emoji.ShowTokenEmojiSelection, 0f, 0f);
        Set(emoji, "_tokenEmojiSelection", EmojiPicker(emoji.transform));
        Nav(emoji, emoji.LastRegistryStep, emoji.NextRegistryStep);

        // The ten grade options run from first of primary to third of secondary, then "Otro".
        Set(grade, "_schoolYearDropdown", Options(Dropdown("Grade", grade.transform, 0f, 100f), "1° primaria", "2° primaria", "3° primaria",
            "4° primaria", "5° primaria", "6° primaria", "1° secundaria", "2° secundaria", "3° secundaria", "Otro"));
        Nav(grade, grade.LastRegistryStep, grade.NextRegistryStep);

        var ages = Dropdown("Age", age.transform, 0f, 100f);
        // One Options call per age from 6 to 18 inclusive, thirteen calls in ascending order.
        for (int years = 6; years <= 18; years++)
        {
            Options(ages, years.ToString());
        }
        Set(age, "_ageDropdown", ages);
        Nav(age, age.LastRegistryStep, age.NextRegistryStep);

        // There are two toggles in one BetterToggleGroup, "m" at x -80 and "f" at x 80. Both start
        // off, so no gender is preselected.
        var genders = Ui("Genders", gender.transform, 0f, 100f, 300f, 100f).gameObject.AddComponent<BetterToggleGroup>();
        genders.toggles = new System.Collections.Generic.List<Toggle>
        {
            Toggle("Gender_m", genders.transform, genders, false, -80f, 0f),
            Toggle("Gender_f", genders.transform, genders, false, 80f, 0f)
        };
        Set(gender, "_toggleGroup", genders);
        Nav(gender, gender.LastRegistryStep, gender.NextRegistryStep);

        var countries = Dropdown("Country", country.transform, 0f, 100f);
        // The country dropdown starts non-interactable, and this step alone among the wizard's
        // steps gets the RegistryManager.
        countries.interactable = false;
        countries.onValueChanged.AddListener(i => country.onCountryChanged(countries));
        Set(country, "_countryDropdown", countries);
        Set(country, "_registryManager", registry);
        Nav(country, country.LastRegistryStep, country.NextRegistryStep);

        var states = Dropdown("State", state.transform, 0f, 100f);
        states.onValueChanged.AddListener(i => state.onStateChanged(states));
        // The state step reads from the country step. The city step (612) reads from both country
        // and state, and the cct step (618) from country.
        Set(state, "_countrySteps", country);
        Set(state, "_stateDropdown", states);
        Nav(state, state.LastRegistryStep, state.NextRegistryStep);

        var cities = Dropdown("City", city.transform, 0f, 100f);
        cities.onValueChanged.AddListener(i => city.onCitieChanged(cities));
        Set(city, "_countrySteps", country);
        Set(city, "_stateSteps", state);
        Set(city, "_citiesDropdown", cities);
        Nav(city, city.LastRegistryStep, city.NextRegistryStep);

        Set(cct, "_cctField", TextField("Cct", cct.transform, 0f, 100f));
        Set(cct, "_countrySteps", country);
        // Besides its loop-set Back to city, the cct step holds the country step as an alternative
        // previous step, matching the wizard path that skips state and city.
        Set(cct, "_altLastRegistryStep", country.gameObject);
        // RegisterUser is added after NextRegistryStep on the same button, so the step's own Next
        // handler runs first on each click.
        Nav(cct, cct.LastRegistryStep, cct.NextRegistryStep).onClick.AddListener(registry.RegisterUser);

        Set(registry, "_logInPanel", login);
        foreach (var step in order)
        {
            // The field name comes from the object name: "CctStep" loses "Step" to become "Cct",
            // then is lower-cased to "_cct". Likewise "PasswordStep" becomes "_password". Renaming
            // a step object changes which field is set.
            Set(registry, "_" + step.name.Replace("Step", "").ToLowerInvariant(), step.GetComponents<MonoBehaviour>()[0]);
        }
        // Both end pages are built the same way and start inactive, differing only in their title
        // text.
        Set(registry, "_registrySeuccessOnline", RegistryDone("RegistrySuccessOnline", r, registry, "¡Listo! Ya tienes tu cuenta."));
        Set(registry, "_registrySeuccessOfline", RegistryDone("RegistrySuccessOffline", r, registry, "¡Listo! Tu cuenta está guardada en este dispositivo."));
    }

    static T Step<T>(string name, Transform parent, string title) where T : MonoBehaviour
    {
        // Each step is a full-screen page under the wizard root with a centred title 250 above the
        // middle.
        var step = Ui(name, parent, 0f, 0f, 1280f, 720f).gameObject.AddComponent<T>();
        Label("Title", step.transform, title, 0f, 250f, 600f);
        // The page is deactivated after its step component is added, so each step starts hidden.
        step.gameObject.SetActive(false);
        return step;
    }

    // A step's Back and Next buttons; steps that validate read Next through their _nextButton.
    static Button Nav(MonoBehaviour step, UnityEngine.Events.UnityAction back, UnityEngine.Events.UnityAction next)
    {
        Button("Back", step.transform, "Atrás", back, -200f, -250f);
        var button = Button("Next", step.transform, "Siguiente", next, 200f, -250f);
        // Only these three step types store the returned button. For the username step it is
        // stored at 554, and for the others it is only returned to the caller.
        if (step is RegistryPasswordStep || step is RegistryQuestionStep || step is RegistryGenderStep)
        {
            Set(step, "_nextButton", button);
        }
        return button;
    }

    // A registry input with its feedback: a tick, a cross and the message under it.
    static TextField TextField(string name, Transform parent, float x, float y)
    {
        var input = Input(name, parent, x, y);
        var field = input.gameObject.AddComponent<TextField>();
        field.field = input;
        // The tick and the cross share one spot 200 to the right of the input and both start
        // inactive; the feedback label sits 40 below, empty.
        Set(field, "_correctIcon", Inactive(Image("Correct", input.transform, 200f, 0f, 40f, 40f, "UI/Registry/Correct").gameObject));
        Set(field, "_wrongIcon", Inactive(Image("Wrong", input.transform, 200f, 0f, 40f, 40f, "UI/Registry/Wrong").gameObject));
        Set(field, "_feedbackLabel", Label("Feedback", input.transform, "", 0f, -40f, 500f));
        return field;
    }

    // The end of the wizard: the online or offline message, and Play, which logs the new player in.
    static GameObject RegistryDone(string name, Transform parent, RegistryManager registry, string text)
    {
        var done = Ui(name, parent, 0f, 0f, 1280f, 720f);
        Label("Title", done, text, 0f, 150f, 800f);
        // Both messages are created active under RegistryCompleteMessage, one over the other at
        // the same spot.
        var message = Ui("CompleteMessage", done, 0f, 50f, 800f, 60f).gameObject.AddComponent<RegistryCompleteMessage>();
        message.connectedMessage = Label("Connected", message.transform, "Tu cuenta quedó registrada en el servidor.", 0f, 0f, 800f).gameObject;
        message.notConnectedMessage = Label("NotConnected", message.transform, "Se enviará al servidor cuando haya conexión.", 0f, 0f, 800f).gameObject;
        // Play on either end page calls the same AutoLogIn on the wizard.
        Button("Play", done, "Jugar", registry.AutoLogIn, 0f, -150f);
        // The page is returned already inactive.
        return Inactive(done.gameObject);
    }

    // The older registration form: page one (account, secret question), page two (profile, place, school, emoji), the end.
    static void RegisterForm(RegisterPanel form, LoginPanel login)
    {
        // Page one stays visible, while pages two and three are hidden through their CanvasGroups.
        // Each page gets its own PanelBase.
        var page1 = Panel("FirstStep", form.transform).gameObject.AddComponent<TelneRen.UI.PanelBase>();
        var page2 = Hidden(Panel("SecondStep", form.transform).GetComponent<CanvasGroup>()).gameObject.AddComponent<TelneRen.UI.PanelBase>();
        var end = Hidden(Panel("FinalStep", form.transform).GetComponent<CanvasGroup>()).gameObject.AddComponent<TelneRen.UI.PanelBase>();
        form.firstStep = page1;
        form.secondStep = page2;
        form.finalStep = end;
        form.loginPanel = login;

        // Each page-one input sits inside a named holder rect 300 x 50 rather than directly on the
        // page.
        form.usernameField = Input("RegUsername", Ui("Username Field", page1.transform, 0f, 200f, 300f, 50f));
        // Every field runs its check when editing ends, not on each keystroke.
        form.usernameField.onEndEdit.AddListener(text => form.CheckUsername());
        // The error labels carry fixed text and start inactive.
        form.usernameError = Inactive(Label("UsernameError", page1.transform, "Nombre no disponible", 350f, 200f).gameObject);
        form.passwordField = Input("RegPassword", Ui("Password Field", page1.transform, 0f, 130f, 300f, 50f));
        form.passwordField.onEndEdit.AddListener(text => form.CheckPassword());
        form.passwordError = Inactive(Label("PasswordError", page1.transform, "Mínimo 6 caracteres", 350f, 130f).gameObject);
        form.confirmField = Input("RegConfirm", Ui("Confirm Password Field", page1.transform, 0f, 60f, 300f, 50f));
        form.confirmField.onEndEdit.AddListener(text => form.CheckConfirmPassword());
        form.confirmError = Inactive(Label("ConfirmError", page1.transform, "Las contraseñas no coinciden", 350f, 60f).gameObject);
        form.questionsDropdown = Dropdown("RegQuestions", page1.transform, 0f, -10f, 600f);
        form.questionsDropdown.onValueChanged.AddListener(i => form.onQuestionChanged(form.questionsDropdown));
        form.answerField = Input("RegAnswer", Ui("Answer Field", page1.transform, 0f, -80f, 300f, 50f));
        form.answerField.onEndEdit.AddListener(form.OnSecretQuestionAnswerEdited);
        form.answerError = Inactive(Label("AnswerError", page1.transform, "Escribe tu respuesta", 350f, -80f).gameObject);
        form.step1NextButton = Button("Step1Next", page1.transform, "Siguiente", form.GoToSecondStep, 200f, -250f);

        form.genderButtons = new Button[2];
        form.checkmark = Resources.Load<Sprite>("UI/Registry/Checked");
        form.nonchecked = Resources.Load<Sprite>("UI/Registry/Unchecked");
        string[] genders = { "m", "f" };
        // The letter and the button are loop-body locals, so each button's two listeners keep
        // their own values. Gender_m sits at x -500 and Gender_f at x -380.
        for (int i = 0; i < 2; i++)
        {
            var letter = genders[i];
            // The button is created with no action; both of its listeners are added just below.
            var button = form.genderButtons[i] = Button("Gender_" + letter, page2.transform, letter == "m" ? "Niño" : "Niña", null, -500f + 120f * i, 200f, 100f);
            Image("Image", button.transform, 0f, 30f, 30f, 30f, "UI/Registry/Unchecked");
            // ChangeGender runs before OnChangeGenderClick on each click.
            button.onClick.AddListener(() => form.ChangeGender(letter));
            button.onClick.AddListener(() => form.OnChangeGenderClick(button));
        }
        form.ageField = Dropdown("RegAge", page2.transform, -200f, 200f, 150f);
        for (int years = 6; years <= 18; years++)
        {
            Options(form.ageField, years.ToString());
        }
        form.schoolYearDropdown = Options(Dropdown("RegGrade", page2.transform, 100f, 200f, 250f), "1° primaria", "2° primaria", "3° primaria",
            "4° primaria", "5° primaria", "6° primaria", "1° secundaria", "2° secundaria", "3° secundaria", "Otro");
        form.countriesDropdown = Dropdown("RegCountry", page2.transform, -300f, 120f);
        form.countriesDropdown.onValueChanged.AddListener(i => form.onCountryChanged(form.countriesDropdown));
        form.statesDropdown = Dropdown("RegState", page2.transform, 50f, 120f);
        form.statesDropdown.onValueChanged.AddListener(i => form.onStateChanged(form.statesDropdown));
        form.postalCodeInput = Input("RegPostalCode", page2.transform, -300f, 50f, 200f);
        form.postalCodeInput.onEndEdit.AddListener(text => form.CheckPostalCode());
        form.citiesDropdown = Dropdown("RegCity", page2.transform, 50f, 50f);
        // onTownChanged receives the selected index directly, unlike the other dropdowns here,
        // whose listeners pass the dropdown itself.
        form.citiesDropdown.onValueChanged.AddListener(form.onTownChanged);
        form.cctField = Input("RegCct", page2.transform, -300f, -20f, 200f);
        form.cctField.onEndEdit.AddListener(text => form.CheckCCT());
        form.schoolInput = Label("School", page2.transform, "", 100f, -20f, 400f);
        form.emojiTokenImage = Image("RegEmoji", page2.transform, -300f, -100f, 80f, 80f);
        Button("RegChooseEmoji", page2.transform, "Cambiar emoji", form.ShowTokenEmojiSelection, -100f, -100f);
        // The second page's button registers directly; the form has no step-by-step validation
        // chain.
        form.step2NextButton = Button("Step2Next", page2.transform, "Registrarme", form.RegisterUser, 200f, -250f);
        form.tokenEmojiSelection = EmojiPicker(page2.transform);

        Label("Done", end.transform, "¡Registro completo!", 0f, 100f);
        var toLogin = Button("ToLogin", end.transform, "Iniciar sesión", () => login.Show(true), 0f, -100f);
        toLogin.onClick.AddListener(() => form.Hide(true));
        // The Back button hangs on the form root, outside the three pages, so hiding one page does
        // not hide it.
        form.backButton = Button("RegBack", form.transform, "Atrás", form.Back, -500f, -300f).gameObject;
    }

    // Recovery: username and emoji, then the secret question's answer, then the new password twice.
    static void ForgotPassword(ForgotPasswordPanel forgot, LoginPanel login)
    {
        // The username check section is a full-screen page. Its answers holder starts inactive,
        // while its Validate button is placed outside the holder.
        var check = forgot.usernameValidationSection = Ui("UsernameValidation", forgot.transform, 0f, 0f, 1280f, 720f).gameObject;
        forgot.usernameField = Input("RecoverUsername", check.transform, 0f, 200f);
        forgot.emojiTokenImage = Image("RecoverEmoji", check.transform, -100f, 120f, 80f, 80f);
        Button("RecoverChooseEmoji", check.transform, "Cambiar emoji", forgot.ShowTokenEmojiSelection, 100f, 120f);
        // Continuar starts the recovery with StartProcess, and Validar checks the chosen answer
        // through ValidateSecretQuestion.
        forgot.checkUsernameButton = Button("CheckUsernameButton", check.transform, "Continuar", forgot.StartProcess, 0f, 40f);
        forgot.answersHolder = Inactive(Ui("Answers", check.transform, 0f, -80f, 800f, 150f).gameObject);
        forgot.questionLabel = Label("Question", forgot.answersHolder.transform, "", 0f, 40f, 700f);
        forgot.answersDropdown = Dropdown("AnswerChoice", forgot.answersHolder.transform, 0f, -20f);
        forgot.wrongChoice = Inactive(Label("WrongChoice", forgot.answersHolder.transform, "", 0f, -60f).gameObject);
        forgot.validateButton = Button("ValidateButton", check.transform, "Validar", forgot.ValidateSecretQuestion, 0f, -200f);
        forgot.tokenEmojiSelection = EmojiPicker(check.transform);

        // The restore section starts inactive beside the username section, both full-screen under
        // the recovery panel.
        var restore = forgot.restorePasswordSection = Inactive(Ui("RestorePassword", forgot.transform, 0f, 0f, 1280f, 720f).gameObject);
        forgot.passwordField = Input("RecoverPassword", restore.transform, 0f, 150f);
        forgot.passwordField.onEndEdit.AddListener(text => forgot.CheckPassword());
        forgot.passwordError = Inactive(Label("PasswordError", restore.transform, "Mínimo 6 caracteres", 350f, 150f).gameObject);
        forgot.confirmPasswordField = Input("RecoverConfirm", restore.transform, 0f, 80f);
        forgot.confirmPasswordField.onEndEdit.AddListener(text => forgot.CheckConfirmPassword());
        forgot.confirmationPasswordError = Inactive(Label("ConfirmError", restore.transform, "Las contraseñas no coinciden", 350f, 80f).gameObject);
        forgot.recoverButton = Button("RecoverButton", restore.transform, "Cambiar contraseña", forgot.RecoverPassword, 0f, 0f);

        forgot.loginPanel = login;
        // Back shows the login panel first, then hides the recovery panel.
        var back = Button("RecoverBack", forgot.transform, "Atrás", () => login.Show(true), -500f, -300f);
        back.onClick.AddListener(() => forgot.Hide(true));
    }
}
