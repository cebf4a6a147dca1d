/*
 * Connects the game to its HTTP API from one component that persists across scenes. Each public
 * call builds a multipart POST, runs it through the ProcessRequest coroutine and reports back only
 * through a pair of Success/Failed events, so listeners must subscribe before calling.
 * ProcessRequest reads the response's "s" code to choose success or failure, and a per-call
 * handler turns the JSON into event args. Lookup tables are cached in the static DbLookup.
 * Building countries first waits for states through the statesReceived flag, which handlers
 * attached in OnEnable set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using UnityEngine;
using UnityEngine.Networking;

using TelneRen;
using TelneRen.Utils;
using TelneRen.SimpleJSON;
using TelneRen.Extensions;
using DG.Tweening;

namespace Gallanix.ServerComms
{
    /// <summary>
    /// Owns every outgoing request of the game's API; results never come back as return values,
    /// only through the events declared below.
    /// </summary>
    public class ServerCommsManager : MonoSingleton<ServerCommsManager>
    {
        /// <summary>
        /// When set, the production URL is used even in debug builds; the GAME_SERVER_URL
        /// environment variable still takes precedence over it.
        /// </summary>
        public bool forcePrdUrl;
        public bool debug;

        /// <summary>
        /// In-memory cache of server lookup tables. A null list means the table has not been loaded
        /// yet; each Request method checks its own list and only contacts the server when it is
        /// null.
        /// </summary>
        private class DBLookup {
            public List<DBIngredient> Ingredients { get; set; }
            public List<DBProduct> Products { get; set; }
            public List<DBCategory> Categories { get; set; }
            public List<DBRecipe> Recipes { get; set; }
            public List<DBMonster> Monsters { get; set; }

            public List<DBMonsterType> MonsterTypes { get; set; }

            // User
            public List<DBCountry> Countries { get; set; }
            /// <summary>
            /// Filled by ProcessStates and later split per country by ProcessCountriesCoroutine, so
            /// states must be loaded before countries are built.
            /// </summary>
            public List<DBState> States { get; set; }
            public List<DBSecretQuestion> Questions { get; set; }
            public List<DBSecretAnwser> Answers { get; set; }

            /// <summary>
            /// Holds only the unfiltered postal code list; results of filtered queries are handed
            /// to listeners but never stored here.
            /// </summary>
            public List<DBPostalCode> PostalCodes { get; set; }
            public List<DBSchoolType> SchoolTypes { get; set; }
        }

        /// <summary>
        /// Static, so the cache is shared by every instance and outlives this component; nothing in
        /// this class ever clears it.
        /// </summary>
        private static DBLookup _dbLookup;
        /// <summary>
        /// Created lazily on first access, so callers can read the lists without checking for a
        /// null lookup object.
        /// </summary>
        private static DBLookup DbLookup {
            get {
                if (_dbLookup == null) {
                    _dbLookup = new DBLookup();
                }
                return _dbLookup;
            }
        }

        /// <summary>
        /// Builds optional form fields. None is a null pair that CreateFormData drops, which lets a
        /// call site omit a field inline with a conditional expression.
        /// </summary>
        private static class DataPair {
            public static KeyValuePair<string, string> Of(string key, string value) {
                return new KeyValuePair<string, string>(key, value);
            }
            public static KeyValuePair<string, string>? None {
                get { return null; }
            }
        }

        /// <summary>
        /// Sent as the X-Gallanix-App-Token header on every request, both by CreateWebRequest and
        /// by the hand-built painting upload.
        /// </summary>
        private const string token = "YOUR_APP_TOKEN";

        private const string serverUrlDev = "https://dev.game-api.example/wsmobile/v1/";
        private const string serverUrlProd = "https://game-api.example/wsmobile/v1/";

        /// <summary>
        /// Chooses the base URL again on every access, in priority order: the GAME_SERVER_URL
        /// environment variable, then forcePrdUrl, then the development server in debug builds,
        /// otherwise production. For example, a debug build with forcePrdUrl off and no variable
        /// set gets serverUrlDev.
        /// </summary>
        private string ServerUrl {
            get {
                // The pattern only matches a non-null string, so an unset variable falls through
                // to the flag checks below.
                if (System.Environment.GetEnvironmentVariable("GAME_SERVER_URL") is string serverUrlEnv) {
                    return serverUrlEnv;
                }

                if (forcePrdUrl) {
                    return serverUrlProd;
                }

                if (Debug.isDebugBuild) {
                    return serverUrlDev;
                }

                return serverUrlProd;
            }
        }

        /// <summary>
        /// Each operation has a Success/Failed pair. Failed receives ResponseErrorArgs carrying
        /// either one of the local error codes below or the server's own status code and message.
        /// </summary>
        public event EventHandler OnValidateUserNameSuccess;
        public event EventHandler<ResponseErrorArgs> OnValidateUserNameFailed;

        public event EventHandler<SessionArgs> OnGetSessionSuccess;
        public event EventHandler<ResponseErrorArgs> OnGetSessionFailed;

        public event EventHandler<RegisterUserArgs> OnRegisterUserSuccess;
        public event EventHandler<ResponseErrorArgs> OnRegisterUserFailed;

        public event EventHandler OnUpdateUserSuccess;
        public event EventHandler<ResponseErrorArgs> OnUpdateUserFailed;

        public event EventHandler<RecoverBeginArgs> OnRecoverBeginSuccess;
        public event EventHandler<ResponseErrorArgs> OnRecoverBeginFailed;

        public event EventHandler OnRecoverEndSuccess;
        public event EventHandler<ResponseErrorArgs> OnRecoverEndFailed;

        public event EventHandler<SavePaintingArgs> OnSavePaintingSuccess;
        public event EventHandler<ResponseErrorArgs> OnSavePaintingFailed;

        public event EventHandler<SaveCapturedMonsterArgs> OnSaveCapturedMonsterSuccess;
        public event EventHandler<ResponseErrorArgs> OnSaveCapturedMonsterFailed;

        public event EventHandler<SaveRecipeArgs> OnSaveRecipeSuccess;
        public event EventHandler<ResponseErrorArgs> OnSaveRecipeFailed;

        public event EventHandler<SaveBattleArgs> OnSaveBattleSuccess;
        public event EventHandler<ResponseErrorArgs> OnSaveBattleFailed;

        public event EventHandler OnSaveAllSuccess;
        public event EventHandler<ResponseErrorArgs> OnSaveAllFailed;

        public event EventHandler<RandomPaintingArgs> OnGetRandomPaintingsSuccess;
        public event EventHandler<ResponseErrorArgs> OnGetRandomPaintingsFailed;

        public event EventHandler<CountryArgs> OnRequestCountriesSuccess;
        public event EventHandler<ResponseErrorArgs> OnRequestCountriesFailed;

        public event EventHandler<SecretQuestionsArgs> OnRequestQuestionsSuccess;
        public event EventHandler<ResponseErrorArgs> OnRequestQuestionsFailed;

        public event EventHandler<SecretAnswersArgs> OnRequestAnswersSuccess;
        public event EventHandler<ResponseErrorArgs> OnRequestAnswersFailed;

        public event EventHandler<IngredientsArgs> OnRequestIngredientsSuccess;
        public event EventHandler<ResponseErrorArgs> OnRequestIngredientsFailed;

        public event EventHandler<ProductsArgs> OnRequestProductsSuccess;
        public event EventHandler<ResponseErrorArgs> OnRequestProductsFailed;

        public event EventHandler<CategoriesArgs> OnRequestCategoriesSuccess;
        public event EventHandler<ResponseErrorArgs> OnRequestCategoriesFailed;

        public event EventHandler<RecipesArgs> OnRequestRecipesSuccess;
        public event EventHandler<ResponseErrorArgs> OnRequestRecipesFailed;

        public event EventHandler<MonstersArgs> OnRequestMonstersSuccess;
        public event EventHandler<ResponseErrorArgs> OnRequestMonstersFailed;

        /// <summary>
        /// Private because only this class requests states; they exist so OnEnable can attach the
        /// handler that sets statesReceived.
        /// </summary>
        private event EventHandler<StateArgs> OnRequestStatesSuccess;
        private event EventHandler<ResponseErrorArgs> OnRequestStatesFailed;

        public event EventHandler<PostalCodeArgs> OnRequestPostalCodesSuccess;
        public event EventHandler<ResponseErrorArgs> OnRequestPostalCodesFailed;

        public event EventHandler<SchoolTypeArgs> OnRequestSchoolTypesSuccess;
        public event EventHandler<ResponseErrorArgs> OnRequestSchoolTypesFailed;

        public event EventHandler OnRestartItemsSuccess;
        public event EventHandler<ResponseErrorArgs> OnRestartItemsFailed;

        /// <summary>
        /// Raised after the operation's own Failed event on a timeout, giving one place to observe
        /// timeouts across all calls.
        /// </summary>
        public event EventHandler OnTimeout;
        /// <summary>
        /// Raised after the operation's own Failed event whenever the transport or HTTP status
        /// reports an error.
        /// </summary>
        public event EventHandler OnNetworkError;

        /// <summary>
        /// Local codes used in ResponseErrorArgs. A failing server status is passed through
        /// unchanged, so listeners see both kinds of code in the same field.
        /// </summary>
        private const int TIMEOUT_ERROR = 1;
        private const int NETWORK_ERROR = 2;
        private const int PARSE_ERROR = 3;

        /// <summary>
        /// Set by OnRequestStateOperationComplete on either states success or failure;
        /// ProcessCountriesCoroutine clears it and polls it once per frame.
        /// </summary>
        private bool statesReceived;

        /// <summary>
        /// These subscriptions are what release ProcessCountriesCoroutine. If they are missing
        /// while states are not cached, nothing sets statesReceived and building countries waits
        /// indefinitely.
        /// </summary>
        private void OnEnable () {
            OnRequestStatesSuccess += OnRequestStateOperationComplete;
            OnRequestStatesFailed += OnRequestStateOperationComplete;

            OnSaveAllSuccess += HandleOnSaveAllSuccess;
            OnSaveAllFailed += HandleOnSaveAllFailed;
        }

        /// <summary>
        /// Mirrors OnEnable exactly, so re-enabling the component does not attach the handlers
        /// twice.
        /// </summary>
        private void OnDisable () {
            OnRequestStatesSuccess -= OnRequestStateOperationComplete;
            OnRequestStatesFailed -= OnRequestStateOperationComplete;

            OnSaveAllSuccess -= HandleOnSaveAllSuccess;
            OnSaveAllFailed -= HandleOnSaveAllFailed;
        }

        /// <summary>
        /// After base.Init, DontDestroyOnLoad keeps this object, its running request coroutines and
        /// its subscriptions alive through scene changes.
        /// </summary>
        public override void Init()
        {
            base.Init();

            DontDestroyOnLoad(gameObject);
        }

        /// <summary>
        /// Shared by success and failure so that a failed states request still releases the waiting
        /// country coroutine; in that case DbLookup.States stays null and every country is built
        /// with an empty state list.
        /// </summary>
        private void OnRequestStateOperationComplete(object sender, EventArgs args) {
            statesReceived = true;
        }

        /// <summary>
        /// Only logs the failure; listeners subscribed elsewhere still receive the same event.
        /// </summary>
        private void HandleOnSaveAllFailed(object sender, ResponseErrorArgs args) {
            Debug.Log("Save All Failed");
            Debug.Log("Error Code: " + args.ErrorCode);
            Debug.Log("Error msg: " + args.ErrorMessage);
        }

        private void HandleOnSaveAllSuccess(object sender, EventArgs args) {
            Debug.Log("Save All Success");
        }

        /// <summary>
        /// The server's verdict arrives only through the events; nothing in a success response is
        /// read.
        /// </summary>
        public void ValidateUserName(string username) {
            var webRequest = CreateWebRequest(ServerUrl + "user/validate",
                DataPair.Of("username", username));

            StartCoroutine(ProcessRequest(webRequest, FireOnValidateSuccess, OnValidateUserNameFailed, -1f));
        }

        private void FireOnValidateSuccess(int responseCode, JSONNode data) {
            OnValidateUserNameSuccess.SafeInvoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Sends the credentials as form fields; FireOnGetSessionSuccess unpacks the response's
        /// "session" object into SessionArgs.
        /// </summary>
        public void GetSession (string username, string password) {
            var webRequest = CreateWebRequest(ServerUrl + "user/session",
                DataPair.Of("username", username),
                DataPair.Of("password", password));

            StartCoroutine(ProcessRequest(webRequest, FireOnGetSessionSuccess, OnGetSessionFailed, -1f));
        }

        /// <summary>
        /// Reads every field of session.user_data and the inventory arrays inside one try block, so
        /// any exception aborts the whole session with a PARSE_ERROR Failed event and no partial
        /// SessionArgs is raised.
        /// </summary>
        private void FireOnGetSessionSuccess (int responseCode, JSONNode data) {
            // Logs the complete response body, including all session data.
            Debug.Log("Received from server: " + data.ToString());

            var user = data["session"];

            // Declared outside the try so the values survive it. Each is overwritten inside the
            // try, and on an exception the method returns early, so these defaults never reach
            // SessionArgs.
            var userId = -1;
            var userName = string.Empty;
            var userGender = string.Empty;
            var userAge = -1;
            var userSchoolYear = "0";
            var userCountryId = -1;
            var userStateId = -1;
            var userLastCheckPoint = string.Empty;
            var userCustomization = default(JSONArray);
            var userTotalMoney = -1;
            var userLanguage = string.Empty;
            var userSchoolCCT = string.Empty;
            var userSchoolStatus = -1;
            var userRegisterAt = default(DateTime);
            var userSessionTime = default(float);
            var userEmoji = -1;
            var userLevelPointsList = string.Empty;

            var assetListArray = default(JSONArray);
            var itemListArray = default(JSONArray);
            var monsterListArray = default(JSONArray);
            var paintListArray = default(JSONArray);
            var productListArray = default(JSONArray);
            var recipeListArray = default(JSONArray);
            var battleListArray = default(JSONArray);
            var userlastUpdateAt = default(DateTime);

            try {
                var userData = user["user_data"];
                userId = userData["user_id"].AsInt;
                userName = userData["username"];
                userGender = userData["gender"];
                userAge = userData["age"].AsInt;
                userSchoolYear = userData["school_year"];
                userCountryId = userData["country_id"].AsInt;
                userStateId = userData["state_id"].AsInt;
                userLastCheckPoint = userData["last_check_point"];
                userCustomization = userData["custom"].AsArray;
                userTotalMoney = userData["total_money"].AsInt;
                userLanguage = userData["language"];
                userSessionTime = userData["session_time"].AsFloat;
                userSchoolCCT = userData["school_cct"];
                userSchoolStatus = userData["status"].AsInt;
                userEmoji = userData["emoji"].AsInt;
                userLevelPointsList = userData["level_point"];

                // Parse null values
                if (userData["register_at"] == "0000-00-00 00:00:00") {
                    // DateTime.Parse rejects a zero date because month 0 is invalid, so that value
                    // is replaced with the device's current local time instead of failing the
                    // whole session.
                    userRegisterAt = DateTime.Now;
                }
                else {
                    // DateTime.Parse uses the current culture, so how an ambiguous date string is
                    // read depends on device settings.
                    userRegisterAt = DateTime.Parse(userData["register_at"]);
                }

                if (userData["last_update"] == "0000-00-00 00:00:00") {
                    userlastUpdateAt = DateTime.Now;
                }
                else {
                    userlastUpdateAt = DateTime.Parse(userData["last_update"]);
                }

                // The inventories are siblings of user_data under "session", not nested inside it.
                assetListArray = user["assets"].AsArray;
                itemListArray = user["items"].AsArray;
                monsterListArray = user["monsters"].AsArray;
                paintListArray = user["paints"].AsArray;

                productListArray = user["products"].AsArray;
                recipeListArray = user["recipes"].AsArray;
                battleListArray = user["battless"].AsArray;
            }
            catch (Exception e) {
                OnGetSessionFailed.SafeInvoke(this, new ResponseErrorArgs(PARSE_ERROR, "Unable to Parse Response Data"));
                Debug.LogError(e.ToString());
                return;
            }

            // Built only after every field parsed successfully; the arguments are positional and
            // must stay in the order the SessionArgs constructor expects.
            var loginSessionData = new SessionArgs(
                userId,
                userName, userGender, userAge, userSchoolYear, userCountryId, userStateId, userLastCheckPoint, userCustomization,
                userTotalMoney, userLanguage, userSchoolStatus, userSchoolCCT, userRegisterAt, assetListArray, itemListArray,
                monsterListArray, paintListArray, productListArray, recipeListArray, battleListArray, userlastUpdateAt, userEmoji, userLevelPointsList);

            OnGetSessionSuccess.SafeInvoke(this, loginSessionData);
        }

        /// <summary>
        /// Optional parameters use sentinels: -1 for numbers and null or empty for strings leave
        /// the field out of the form. language, emoji and school_year are always sent, so the
        /// default schoolYear of -1 reaches the server as "-1".
        /// </summary>
        public void RegisterUser (string username, string gender, int age, string password, int secretQuestionId,
            string secretAnswer, int countryId = -1, int stateId = -1, string lastCheckPoint = null,
            string custom = null, int totalMoney = -1, string language = "es", DateTime? registrationTime = null,
            string schoolCCT = null, string town = null, int emojiId = 1, int schoolYear = -1, string json_data = null) {

            // For example, countryId 5 with stateId left at -1 adds country_id=5 and no state_id
            // field; registrationTime, when given, is formatted with the invariant culture in
            // 24-hour form.
            var webRequest = CreateWebRequest(ServerUrl + "user/registry",
                DataPair.Of("username", username),
                DataPair.Of("gender", gender),
                DataPair.Of("age", age.ToString()),
                DataPair.Of("password", password),
                DataPair.Of("secret_question_id", secretQuestionId.ToString()),
                DataPair.Of("secret_answer", secretAnswer),
                countryId > -1 ? DataPair.Of("country_id", countryId.ToString()) : DataPair.None,
                stateId > -1 ? DataPair.Of("state_id", stateId.ToString()) : DataPair.None,
                !string.IsNullOrEmpty(lastCheckPoint) ? DataPair.Of("last_check_point", lastCheckPoint) : DataPair.None,
                !string.IsNullOrEmpty(custom) ? DataPair.Of("custom", custom) : DataPair.None,
                totalMoney > -1 ? DataPair.Of("total_money", totalMoney.ToString()) : DataPair.None,
                DataPair.Of("language", language),
                registrationTime.HasValue ? DataPair.Of("register_at", registrationTime.Value.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture)) : DataPair.None,
                !string.IsNullOrEmpty(schoolCCT) ? DataPair.Of("school_cct", schoolCCT) : DataPair.None,
                !string.IsNullOrEmpty(town) ? DataPair.Of("town", town) : DataPair.None,
                DataPair.Of("emoji", emojiId.ToString()),
                DataPair.Of("school_year", schoolYear.ToString()),
                !string.IsNullOrEmpty(json_data) ? DataPair.Of("json_data", json_data) : DataPair.None);

            StartCoroutine(ProcessRequest(webRequest, FireOnRegisterUserSuccess, OnRegisterUserFailed, -1f));
        }

        /// <summary>
        /// user_id is read as a string and parsed with int.Parse, so a missing or non-numeric id
        /// raises a PARSE_ERROR Failed event instead of success.
        /// </summary>
        private void FireOnRegisterUserSuccess(int errorCode, JSONNode data) {
            var userId = -1;

            try {
                userId = int.Parse(data["user_id"]);
            }
            catch (Exception e) {
                OnRegisterUserFailed.SafeInvoke(this, new ResponseErrorArgs(PARSE_ERROR, "Unable to Parse Response Data"));
                Debug.LogError(e.ToString());
                return;
            }

            OnRegisterUserSuccess.SafeInvoke(this, new RegisterUserArgs(userId));
        }

        /// <summary>
        /// Only user_id is required. Every other field is sent only when it differs from its
        /// sentinel (-1, null or empty), so a call with just userId posts a single field.
        /// </summary>
        public void UpdateUser (string userId, string gender = null,
            int age = -1, string schoolYear = null, int countryId = -1, int stateId = -1, string lastCheckPoint = null,
            string custom = null, int totalMoney = -1, string language = null,
            DateTime? registrationTime = null) {

            var webRequest = CreateWebRequest(ServerUrl + "user/update",
                DataPair.Of("user_id", userId),
                !string.IsNullOrEmpty(gender) ? DataPair.Of("gender", gender) : DataPair.None,
                age > -1 ? DataPair.Of("age", age.ToString()) : DataPair.None,
                !string.IsNullOrEmpty(schoolYear) ? DataPair.Of("school_year", schoolYear) : DataPair.None,
                countryId > -1 ? DataPair.Of("country_id", countryId.ToString()) : DataPair.None,
                stateId > -1 ? DataPair.Of("state_id", stateId.ToString()) : DataPair.None,
                !string.IsNullOrEmpty(lastCheckPoint) ? DataPair.Of("last_check_point", lastCheckPoint) : DataPair.None,
                !string.IsNullOrEmpty(custom) ? DataPair.Of("custom", custom) : DataPair.None,
                totalMoney > -1 ? DataPair.Of("total_money", totalMoney.ToString()) : DataPair.None,
                !string.IsNullOrEmpty(language) ? DataPair.Of("language", language) : DataPair.None);

            StartCoroutine(ProcessRequest(webRequest, FireOnUpdateUserSuccess, OnUpdateUserFailed, -1f));
        }

        private void FireOnUpdateUserSuccess(int errorCode, JSONNode data) {
            OnUpdateUserSuccess.SafeInvoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Starts account recovery; the response carries the account's stored question and the
        /// answer choices for it.
        /// </summary>
        public void RecoverBegin (string username, int emojiId) {
            var webRequest = CreateWebRequest(ServerUrl + "user/recover/begin",
                DataPair.Of("username", username),
                DataPair.Of("emoji", emojiId.ToString()));

            StartCoroutine(ProcessRequest(webRequest, FireOnRecoverBeginSuccess, OnRecoverBeginFailed, -1f));
        }

        /// <summary>
        /// The answer list is read from a key built from the parsed question id, so
        /// secret_question_id 3 reads begin_data["questions_3"]["answers"]; each answer's string
        /// Value is kept in order.
        /// </summary>
        private void FireOnRecoverBeginSuccess(int errorCode, JSONNode data) {
            var userId = -1;
            var username = string.Empty;
            var secretQuestionId = -1;
            var secretAnswer = string.Empty;
            var questionsList = new List<string>();

            try {
                var beginData = data["begin_data"];
                var userData = beginData["user_data"];
                // int.Parse throws on a missing or non-numeric id, which the catch turns into a
                // PARSE_ERROR Failed event.
                userId = int.Parse(userData["user_id"]);
                username = userData["username"];
                secretQuestionId = int.Parse(userData["secret_question_id"]);
                secretAnswer = userData["secret_answer"];

                var answersArray = beginData["questions_" + secretQuestionId]["answers"].AsArray;
                foreach (JSONNode answer in answersArray) {
                    questionsList.Add(answer.Value);
                }
            }
            catch (Exception e) {
                OnRecoverBeginFailed.SafeInvoke(this, new ResponseErrorArgs(PARSE_ERROR, "Unable to Parse Response Data"));
                Debug.LogError(e.ToString());
                return;
            }

            OnRecoverBeginSuccess.SafeInvoke(this, new RecoverBeginArgs(userId, username, secretQuestionId, secretAnswer, questionsList));
        }

        /// <summary>
        /// Completes recovery. The answer travels in a field named answer, not secret_answer as in
        /// RegisterUser.
        /// </summary>
        public void RecoverEnd(string username, int secretQuestionId, string secretAnswer, string password) {
            Debug.Log("Send recover end");

            var webRequest = CreateWebRequest(ServerUrl + "user/recover/end",
                DataPair.Of("username", username),
                DataPair.Of("secret_question_id", secretQuestionId.ToString()),
                DataPair.Of("answer", secretAnswer),
                DataPair.Of("password", password));

            StartCoroutine(ProcessRequest(webRequest, FireOnRecoverEndSuccess, OnRecoverEndFailed, -1f));
        }

        private void FireOnRecoverEndSuccess(int errorCode, JSONNode data) {
            OnRecoverEndSuccess.SafeInvoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// CreateWebRequest only accepts string pairs, so the PNG bytes go through a WWWForm and
        /// the token header has to be added here by hand.
        /// </summary>
        public void SavePainting (string userId, string levelId, string fileName, byte[] image) {
            // CAUTION: Special conditions with multiparts
            WWWForm form = new WWWForm();
            form.AddField("user_id", userId);
            form.AddField("level_id", levelId);
            // Labelled image/png whatever the bytes hold; fileName becomes the part's file name.
            form.AddBinaryData("file", image, fileName, "image/png");

            var webRequest = UnityWebRequest.Post(ServerUrl + "user/paints", form);
            webRequest.SetRequestHeader("X-Gallanix-App-Token", token);

            StartCoroutine(ProcessRequest(webRequest, FireSavePaintingSuccess, OnSavePaintingFailed, -1f));
        }

        /// <summary>
        /// A user_paint_id that int.Parse rejects turns into a PARSE_ERROR Failed event; otherwise
        /// the new id and URL are raised together.
        /// </summary>
        private void FireSavePaintingSuccess (int errorCode, JSONNode data) {
            var userPaintId = -1;
            var paintUrl = string.Empty;

            try {
                userPaintId = int.Parse(data["user_paint_id"]);
                paintUrl = data["paint_url"];
            }
            catch (Exception e) {
                OnSavePaintingFailed.SafeInvoke(this, new ResponseErrorArgs(PARSE_ERROR, "Unable to Parse Response Data"));
                Debug.LogError(e);
                return;
            }

            OnSavePaintingSuccess.SafeInvoke(this, new SavePaintingArgs(userPaintId, paintUrl));
        }

        public void SaveCapturedMonster (string userId, string monsterId) {
            var webRequest = CreateWebRequest(ServerUrl + "user/monsters",
                DataPair.Of("user_id", userId),
                DataPair.Of("monster_id", monsterId));

            StartCoroutine(ProcessRequest(webRequest, FireOnSaveCapturedMonsterSuccess, OnSaveCapturedMonsterFailed, -1f));
        }

        /// <summary>
        /// Same pattern as the other save handlers: only a user_monster_id that int.Parse rejects
        /// leads to the Failed event.
        /// </summary>
        private void FireOnSaveCapturedMonsterSuccess (int errorCode, JSONNode data) {
            var userMonsterId = -1;

            try {
                userMonsterId = int.Parse(data["user_monster_id"]);
            }
            catch (Exception e) {
                OnSaveCapturedMonsterFailed.SafeInvoke(this, new ResponseErrorArgs(PARSE_ERROR, "Unable to Parse Response Data"));
                Debug.LogError(e);
                return;
            }

            OnSaveCapturedMonsterSuccess.SafeInvoke(this, new SaveCapturedMonsterArgs(userMonsterId));
        }

        public void SaveRecipe (string userId, string recipeId) {
            var webRequest = CreateWebRequest(ServerUrl + "user/recipes",
                DataPair.Of("user_id", userId),
                DataPair.Of("recipe_id", recipeId));

            StartCoroutine(ProcessRequest(webRequest, FireOnSaveRecipeSuccess, OnSaveRecipeFailed, -1f));
        }

        private void FireOnSaveRecipeSuccess(int errorCode, JSONNode data) {
            var userRecipeId = -1;

            try {
                userRecipeId = int.Parse(data["user_recipe_id"]);
            }
            catch (Exception e) {
                OnSaveRecipeFailed.SafeInvoke(this, new ResponseErrorArgs(PARSE_ERROR, "Unable to Parse Response Data"));
                Debug.LogError(e);
                return;
            }

            OnSaveRecipeSuccess.SafeInvoke(this, new SaveRecipeArgs(userRecipeId));
        }

        /// <summary>
        /// battleDetails is sent unchanged in the json field; the remaining values are converted to
        /// text here.
        /// </summary>
        public void SaveBattle (string userId, string levelId, string monsterId, string battleDetails, float time,
            int playerEnergy, int monsterEnergy, bool battleWon) {

            // time uses the invariant culture, so 12.5 is always sent as "12.5" and never "12,5"
            // on devices with a comma decimal separator; won is sent as "1" or "0".
            var webRequest = CreateWebRequest(ServerUrl + "user/battles",
                DataPair.Of("user_id", userId),
                DataPair.Of("level_id", levelId),
                DataPair.Of("monster_id", monsterId),
                DataPair.Of("json", battleDetails),
                DataPair.Of("time", time.ToString(CultureInfo.InvariantCulture)),
                DataPair.Of("user_final_life", playerEnergy.ToString()),
                DataPair.Of("monster_final_life", monsterEnergy.ToString()),
                DataPair.Of("won", battleWon ? "1" : "0"));

            StartCoroutine(ProcessRequest(webRequest, FireOnSaveBattleSuccess, OnSaveBattleFailed, -1f));
        }

        private void FireOnSaveBattleSuccess(int errorCode, JSONNode data) {
            var userBattleId = -1;

            try {
                userBattleId = int.Parse(data["user_battle_id"]);
            }
            catch (Exception e) {
                OnSaveBattleFailed.SafeInvoke(this, new ResponseErrorArgs(PARSE_ERROR, "Unable to Parse Response Data"));
                Debug.LogError(e);
                return;
            }

            OnSaveBattleSuccess.SafeInvoke(this, new SaveBattleArgs(userBattleId));
        }

        /// <summary>
        /// Serialises the whole session with GetSessionJsonObject and posts it as one json_data
        /// string; the log handlers attached in OnEnable also receive the outcome.
        /// </summary>
        public void SaveAllData(SaveStateManager.SessionData sessionData) {
            var jsonObject = GetSessionJsonObject(sessionData);
            var webRequest = CreateWebRequest(ServerUrl + "user/alldata",
                DataPair.Of("user_id", sessionData.userId.ToString()),
                DataPair.Of("json_data", jsonObject.ToString()));

            StartCoroutine(ProcessRequest(webRequest, FireOnSaveAllSuccess, OnSaveAllFailed, -1f));
        }

        /// <summary>
        /// Builds the save payload: a user_data object plus one array for each non-null list. A
        /// null list leaves its key out entirely, while an empty list sends an empty array.
        /// </summary>
        public JSONObject GetSessionJsonObject(SaveStateManager.SessionData sessionData) {
            var sessionJSON = new JSONObject();

            #region User Data
            var userJSON = new JSONObject();

            // Each customization entry becomes an object of feature, x, y, z and w, taken from its
            // ID and the four components of elementData.
            if (sessionData.customizationList != null) {
                var customJSONArray = new JSONArray();
                foreach (SaveStateManager.CustomizationElement customizationData in sessionData.customizationList) {
                    var customJSONObject = new JSONObject();
                    customJSONObject["feature"]  = customizationData.ID;
                    customJSONObject["x"] = customizationData.elementData.x;
                    customJSONObject["y"] = customizationData.elementData.y;
                    customJSONObject["z"] = customizationData.elementData.z;
                    customJSONObject["w"] = customizationData.elementData.w;
                    customJSONArray.Add(customJSONObject);
                }
                userJSON["custom"] = customJSONArray;
            }

            // Negative money is clamped to 0 and written back into sessionData.userData before
            // sending, so -20 is sent as "0".
            if (sessionData.userData.totalMoney < 0) {
                sessionData.userData.totalMoney = 0;
            }

            // Sent as a JSON string rather than a number.
            userJSON["total_money"] = new JSONString(sessionData.userData.totalMoney.ToString());

            // An empty or null language code falls back to "es", which is also written back into
            // sessionData.
            if (string.IsNullOrEmpty(sessionData.userData.languageCode))
                sessionData.userData.languageCode = "es";

            userJSON["language"] = new JSONString(sessionData.userData.languageCode);

            // An empty school year defaults to "1", again written back before serialising.
            if (string.IsNullOrEmpty(sessionData.userData.schoolYear))
                sessionData.userData.schoolYear = "1";

            userJSON["school_year"] = new JSONString(sessionData.userData.schoolYear);

            // checkPointDict must not be null, since reading its Values throws otherwise. Each
            // checkpoint is serialised with JsonUtility and the texts are joined, so
            // last_check_point holds one string shaped like "[{...},{...}]" rather than a nested
            // JSON array.
            List<SaveStateManager.CheckpointInfo> checkPointData = new List<SaveStateManager.CheckpointInfo>(sessionData.checkPointDict.Values);
            if (checkPointData != null)
            {
                userJSON["last_check_point"] = "[" + string.Join(",", checkPointData.Select(c => JsonUtility.ToJson(c))) + "]";
            }

            userJSON["session_time"] = sessionData.sessionTimeSeconds.ToString();

            // level_point is left out entirely when the string is null or empty.
            if (!string.IsNullOrEmpty(sessionData.levelPicturesEnabled)) {
                userJSON["level_point"] = sessionData.levelPicturesEnabled;
            }

            sessionJSON["user_data"] = userJSON;
            #endregion

            // Each asset's idList is joined with commas into the color field, so ids 3 and 7 give
            // "3,7".
            if (sessionData.assetList != null) {
                var assetJsonArray = new JSONArray();
                foreach (SaveStateManager.AssetElement assetData in sessionData.assetList) {
                    var assetObject = new JSONObject();
                    assetObject["asset_id"] = assetData.groupId;
                    var codeList = assetData.idList.Select(x => x.ToString()).ToArray();
                    assetObject["color"] = string.Join(",", codeList);

                    assetJsonArray.Add(assetObject);
                }
                sessionJSON["assets"] = assetJsonArray;
            }

            // Ingredients go under the items key, each with its id, level and amount as strings.
            if (sessionData.ingredientList != null) {
                var itemJsonArray = new JSONArray();
                foreach (SaveStateManager.IngredientElement itemData in sessionData.ingredientList) {
                    var itemObject = new JSONObject();
                    itemObject["ingredient_id"] = itemData.ID.ToString();
                    itemObject["level_id"] = itemData.levelId.ToString();
                    itemObject["amount"] = itemData.amount.ToString();

                    itemJsonArray.Add(itemObject);
                }
                sessionJSON["items"] = itemJsonArray;
            }

            // bestiario carries the monster's bestiaryInfoPurchased value alongside its id.
            if (sessionData.monsterList != null) {
                var monsterJsonArray = new JSONArray();
                foreach (SaveStateManager.MonsterElement monsterData in sessionData.monsterList) {
                    var monsterObject = new JSONObject();
                    monsterObject["monster_id"] = monsterData.ID;
                    monsterObject["bestiario"] = monsterData.bestiaryInfoPurchased;

                    monsterJsonArray.Add(monsterObject);
                }
                sessionJSON["monsters"] = monsterJsonArray;
            }

            if (sessionData.productList != null) {
                var productJsonArray = new JSONArray();
                foreach (SaveStateManager.ProductElement productData in sessionData.productList) {
                    var productObject = new JSONObject();
                    productObject["product_id"] = productData.ID.ToString();
                    productObject["level_id"] = productData.levelId.ToString();
                    productObject["amount"] = productData.amount.ToString();

                    productJsonArray.Add(productObject);
                }
                sessionJSON["products"] = productJsonArray;
            }

            // Each recipe string is stored under a product_id key, one object per entry.
            if (sessionData.recipeList != null) {
                var recipeJsonArray = new JSONArray();
                foreach (string recipeData in sessionData.recipeList) {
                    var recipeObject = new JSONObject();
                    recipeObject["product_id"] = recipeData;

                    recipeJsonArray.Add(recipeObject);
                }
                sessionJSON["recipes"] = recipeJsonArray;
            }

            // Pending combinations are sent under the mojimix key, one object per id.
            if (sessionData.pendingCombinationsList != null) {
                var pendingCombinationsJsonArray = new JSONArray();
                foreach (string pendingCombDataID in sessionData.pendingCombinationsList) {
                    var pendingCombinationsObject = new JSONObject();
                    pendingCombinationsObject["combination"] = pendingCombDataID;

                    pendingCombinationsJsonArray.Add(pendingCombinationsObject);
                }
                sessionJSON["mojimix"] = pendingCombinationsJsonArray;
            }

            return sessionJSON;
        }

        private void FireOnSaveAllSuccess(int errorCode, JSONNode data) {
            OnSaveAllSuccess.SafeInvoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// paintCount travels in the form field named l.
        /// </summary>
        public void GetRandomPaintings(string userId, int paintCount) {
            var webRequest = CreateWebRequest(ServerUrl + "user/paintsramdom",
                DataPair.Of("user_id", userId),
                DataPair.Of("l", paintCount.ToString()));

            StartCoroutine(ProcessRequest(webRequest, FireOnGetRandomPaintingsSuccess, OnGetRandomPaintingsFailed, -1f));
        }

        /// <summary>
        /// Builds one DBPainting per element of paints from its id and paint_url. There is no catch
        /// here, so an exception escapes to ProcessRequest, which disposes the request and rethrows
        /// without raising the Failed event.
        /// </summary>
        private void FireOnGetRandomPaintingsSuccess (int errorCode, JSONNode data) {
            var paintingList = new List<DBPainting>();

            var paintingData = data["paints"].AsArray;
            for (int i = 0; i < paintingData.Count; i++) {
                var dbPainting = new DBPainting(paintingData[i]["id"].AsInt, paintingData[i]["paint_url"]);
                paintingList.Add(dbPainting);
            }

            OnGetRandomPaintingsSuccess.SafeInvoke(this, new RandomPaintingArgs(paintingList));
        }

        /// <summary>
        /// The success response carries no data that is read; only the events report the outcome.
        /// </summary>
        public void RestartItems(string userId) {
            var webRequest = CreateWebRequest(ServerUrl + "user/restartitems",
                DataPair.Of("user_id", userId));

            StartCoroutine(ProcessRequest(webRequest, FireOnResetItemsSucces, OnRestartItemsFailed, -1f));
        }

        private void FireOnResetItemsSucces (int errorCode, JSONNode data) {
            OnRestartItemsSuccess.SafeInvoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// With a filled cache, success fires synchronously before this method returns; otherwise
        /// it fires on a later frame once the request completes. Either way, listeners must be
        /// attached before the call.
        /// </summary>
        public void RequestIngredients() {
            if (DbLookup.Ingredients != null) {
                OnRequestIngredientsSuccess.SafeInvoke(this, new IngredientsArgs(DbLookup.Ingredients));
                return;
            }

            var webRequest = CreateWebRequest(ServerUrl + "lookup/ingredients");
            StartCoroutine(ProcessRequest(webRequest, ProcessIngredients, OnRequestIngredientsFailed, -1f));
        }

        /// <summary>
        /// Parses each entry of ingredients_lookup and replaces the cache. Like the other lookup
        /// handlers it has no catch: a malformed register_at makes DateTime.Parse throw, and the
        /// exception reaches ProcessRequest without any Failed event being raised.
        /// </summary>
        private void ProcessIngredients(int errorCode, JSONNode data) {
            var ingredientsList = new List<DBIngredient>();

            var jsonNode = data["ingredients_lookup"];
            foreach (JSONNode ingredientData in jsonNode.AsArray) {
                var id = ingredientData["ingredient_id"].AsInt;
                var name = ingredientData["name"];
                var image = ingredientData["image"];
                var status = ingredientData["status"].AsBool;
                var registrationTime = DateTime.Parse(ingredientData["register_at"]);

                ingredientsList.Add(new DBIngredient(id, name, image, status, registrationTime));
            }

            DbLookup.Ingredients = ingredientsList;
            OnRequestIngredientsSuccess.SafeInvoke(this, new IngredientsArgs(DbLookup.Ingredients));
        }

        public void RequestProducts() {
            if (DbLookup.Products != null) {
                OnRequestProductsSuccess.SafeInvoke(this, new ProductsArgs(DbLookup.Products));
                return;
            }

            var webRequest = CreateWebRequest(ServerUrl + "lookup/products");
            StartCoroutine(ProcessRequest(webRequest, ProcessProducts, OnRequestProductsFailed, -1f));
        }

        /// <summary>
        /// Each product keeps both its category id and category name, so no separate categories
        /// lookup is needed to display them.
        /// </summary>
        private void ProcessProducts(int errorCode, JSONNode data) {
            var productList = new List<DBProduct>();

            var jsonNode = data["products_lookup"];
            foreach (JSONNode productData in jsonNode.AsArray) {
                var id = productData["product_id"].AsInt;
                var categoryId = productData["category_id"].AsInt;
                var category = productData["category"];
                var value = (int)productData["value"];
                var name = productData["name"];
                var image = productData["image"];
                var status = productData["status"].AsBool;
                var registrationTime = DateTime.Parse(productData["register_at"]);

                productList.Add(new DBProduct(id, categoryId, category, name, image, status, registrationTime));
            }

            DbLookup.Products = productList;
            OnRequestProductsSuccess.SafeInvoke(this, new ProductsArgs(DbLookup.Products));
        }

        public void RequestCategories() {
            if (DbLookup.Categories != null) {
                OnRequestCategoriesSuccess.SafeInvoke(this, new CategoriesArgs(DbLookup.Categories));
                return;
            }

            var webRequest = CreateWebRequest(ServerUrl + "lookup/categories");
            StartCoroutine(ProcessRequest(webRequest, ProcessCategories, OnRequestCategoriesFailed, -1f));
        }

        /// <summary>
        /// Categories follow the same parse-then-cache pattern; the list replaces any earlier cache
        /// only after every entry parsed.
        /// </summary>
        private void ProcessCategories (int errorCode, JSONNode data) {
            var categoryList = new List<DBCategory>();

            var jsonNode = data["categories_lookup"];
            foreach (JSONNode categoryData in jsonNode.AsArray) {
                var id = categoryData["category_id"].AsInt;
                var category = categoryData["category"];
                var status = categoryData["status"].AsBool;
                var registrationTime = DateTime.Parse(categoryData["register_at"]);

                categoryList.Add(new DBCategory(id, category, status, registrationTime));
            }

            DbLookup.Categories = categoryList;
            OnRequestCategoriesSuccess.SafeInvoke(this, new CategoriesArgs(DbLookup.Categories));
        }

        public void RequestRecipes() {
            if (DbLookup.Recipes != null) {
                OnRequestRecipesSuccess.SafeInvoke(this, new RecipesArgs(DbLookup.Recipes));
                return;
            }

            var webRequest = CreateWebRequest(ServerUrl + "lookup/recipes");
            StartCoroutine(ProcessRequest(webRequest, ProcessRecipes, OnRequestRecipesFailed, -1f));
        }

        /// <summary>
        /// Each recipe records both ingredients' ids and names and the product it yields.
        /// </summary>
        private void ProcessRecipes (int errorCode, JSONNode data) {
            var recipeList = new List<DBRecipe>();

            var jsonNode = data["recipes_lookup"];
            foreach (JSONNode recipeData in jsonNode.AsArray) {
                var id = recipeData["recipe_id"].AsInt;
                var ingredientAId = recipeData["ingredient_a_id"].AsInt;
                var ingredientA = recipeData["ingredient_a"];
                var ingredientBId = recipeData["ingredient_b_id"].AsInt;
                var ingredientB = recipeData["ingredient_b"];
                var productId = recipeData["product_id"].AsInt;
                var product = recipeData["product"];
                var status = recipeData["status"].AsBool;
                var registrationTime = DateTime.Parse(recipeData["register_at"]);

                recipeList.Add(new DBRecipe(id, ingredientAId, ingredientA, ingredientBId,
                    ingredientB, productId, product, status, registrationTime));
            }

            DbLookup.Recipes = recipeList;
            OnRequestRecipesSuccess.SafeInvoke(this, new RecipesArgs(DbLookup.Recipes));
        }

        public void RequestMonsters() {
            if (DbLookup.Monsters != null) {
                OnRequestMonstersSuccess.SafeInvoke(this, new MonstersArgs(DbLookup.Monsters));
                return;
            }

            var webRequest = CreateWebRequest(ServerUrl + "lookup/monsters");
            StartCoroutine(ProcessRequest(webRequest, ProcessMonsters, OnRequestMonstersFailed, -1f));
        }

        /// <summary>
        /// Each monster gets a new placeholder type with id -1; no type field is read from the
        /// response.
        /// </summary>
        private void ProcessMonsters (int errorCode, JSONNode data) {
            var monsterList = new List<DBMonster>();

            var jsonNode = data["monsters_lookup"];
            foreach (JSONNode monsterData in jsonNode.AsArray) {
                var id = monsterData["monster_id"].AsInt;
                var type = new DBMonsterType(-1, "Unknown Type", true, System.DateTime.Now);
                var levelId = monsterData["level_id"].AsInt;
                var level = monsterData["level"];
                var name = monsterData["name"];
                var energy = monsterData["energy_total"].AsInt;
                var status = monsterData["status"].AsBool;
                var registrationTime = DateTime.Parse(monsterData["register_at"]);

                monsterList.Add(new DBMonster(id, type, levelId, level, name, energy, status, registrationTime));
            }

            DbLookup.Monsters = monsterList;
            OnRequestMonstersSuccess.SafeInvoke(this, new MonstersArgs(DbLookup.Monsters));
        }

        /// <summary>
        /// When offline, questions are read from a bundled copy. Both paths end in
        /// ProcessQuestions, so the cache is filled either way.
        /// </summary>
        public void RequestQuestions() {
            if (DbLookup.Questions != null) {
                OnRequestQuestionsSuccess.SafeInvoke(this, new SecretQuestionsArgs(DbLookup.Questions));
                return;
            }

            // Connectivity is only checked on a cache miss.
            if (MonoSingleton<ConnectivityManager>.Instance.IsConnected()) {
                var webRequest = CreateWebRequest(ServerUrl + "lookup/questiontypes");
                StartCoroutine(ProcessRequest(webRequest, ProcessQuestions, OnRequestQuestionsFailed, -1f));
            }
            else {
                ProcessLocalQuestions();
            }
        }

        private void ProcessLocalQuestions() {
            StartCoroutine(ProcesLocalQuestionsCoroutine());
        }

        /// <summary>
        /// Yields one frame first, so the success event fires after RequestQuestions has returned,
        /// as it would on the network path. Resources.Load returns null if the asset is missing,
        /// and reading text then throws.
        /// </summary>
        IEnumerator ProcesLocalQuestionsCoroutine() {
            yield return null;
            var textAsset = Resources.Load<TextAsset>("DB/questiontypes_lookup");
            // 0 stands in for the response code here.
            ProcessQuestions(0, JSON.Parse(textAsset.text));
        }

        private void ProcessQuestions(int errorCode, JSONNode data) {
            var questionList = new List<DBSecretQuestion>();

            var jsonNode = data["questiontypes_lookup"];
            foreach (JSONNode questionData in jsonNode.AsArray) {
                var id = questionData["question_type_id"].AsInt;
                var question = questionData["question"];
                var status = questionData["status"].AsBool;
                var registrationTime = DateTime.Parse(questionData["register_at"]);

                questionList.Add(new DBSecretQuestion(id, question, status, registrationTime));
            }

            DbLookup.Questions = questionList;
            OnRequestQuestionsSuccess.SafeInvoke(this, new SecretQuestionsArgs(DbLookup.Questions));
        }

        /// <summary>
        /// Unlike questions, countries and states, answers have no offline fallback; a cache miss
        /// always contacts the server.
        /// </summary>
        public void RequestAnswers() {
            if (DbLookup.Answers != null) {
                OnRequestAnswersSuccess.SafeInvoke(this, new SecretAnswersArgs(DbLookup.Answers));
                return;
            }

            var webRequest = CreateWebRequest(ServerUrl + "lookup/answertypes");
            StartCoroutine(ProcessRequest(webRequest, ProcessAnswers, OnRequestAnswersFailed, -1f));
        }

        private void ProcessAnswers (int errorCode, JSONNode data) {
            var answerList = new List<DBSecretAnwser>();

            var jsonNode = data["answertypes_lookup"];
            foreach (JSONNode answerData in jsonNode.AsArray) {
                var id = answerData["answer_type_id"].AsInt;
                var answer = answerData["answer"];
                var status = answerData["status"].AsBool;
                var registrationTime = DateTime.Parse(answerData["register_at"]);

                answerList.Add(new DBSecretAnwser(id, answer, status, registrationTime));
            }

            DbLookup.Answers = answerList;
            OnRequestAnswersSuccess.SafeInvoke(this, new SecretAnswersArgs(DbLookup.Answers));
        }

        /// <summary>
        /// On a cache miss, country building goes through ProcessCountriesCoroutine, which first
        /// makes sure the states are loaded.
        /// </summary>
        public void RequestCountries() {
            if (DbLookup.Countries != null) {
                OnRequestCountriesSuccess.SafeInvoke(this, new CountryArgs(DbLookup.Countries));
                return;
            }

            if (MonoSingleton<ConnectivityManager>.Instance.IsConnected()) {
                var webRequest = CreateWebRequest(ServerUrl + "lookup/countrytypes");
                StartCoroutine(ProcessRequest(webRequest, ProcessCountries, OnRequestCountriesFailed, -1f));
            }
            else {
                ProcessLocalCountries();
            }
        }

        private void ProcessLocalCountries() {
            StartCoroutine(ProcessLocalCountriesCoroutine());
        }

        /// <summary>
        /// Loads the bundled countries and runs the same building coroutine as the network path, so
        /// states are still loaded first.
        /// </summary>
        IEnumerator ProcessLocalCountriesCoroutine() {
            var textAsset = Resources.Load<TextAsset>("DB/countrytypes_lookup");
            yield return ProcessCountriesCoroutine(JSON.Parse(textAsset.text));
        }

        private void ProcessCountries(int errorCode, JSONNode data) {
            StartCoroutine(ProcessCountriesCoroutine(data));
        }

        /// <summary>
        /// If states are not cached, requests them and polls once per frame until the states
        /// success or failure handler sets the flag. Each country then takes the states whose
        /// CountryId matches its own, so country 2 gets every DBState with CountryId 2, and a
        /// country without a match gets an empty list.
        /// </summary>
        private IEnumerator ProcessCountriesCoroutine(JSONNode data) {
            if (DbLookup.States == null) {
                // Cleared before requesting, so a true value left from an earlier states load
                // cannot skip the wait.
                statesReceived = false;
                RequestStates();
                while (!statesReceived) yield return null;
            }

            var countryList = new List<DBCountry>();

            var countryData = data["countrytypes_lookup"];
            foreach (JSONNode country in countryData.AsArray) {
                var countryId = country["country_id"].AsInt;
                var countryName = country["country"];
                var registrationTime = DateTime.Parse(country["register_at"]);
                var status = country["status"].AsBool;
                var stateList = new List<DBState>();
                if (DbLookup.States != null) {
                    stateList = DbLookup.States.Where(state => state.CountryId == countryId).ToList();
                }

                countryList.Add(new DBCountry(countryId, countryName, status, registrationTime, stateList));
            }

            DbLookup.Countries = countryList;
            OnRequestCountriesSuccess.SafeInvoke(this, new CountryArgs(DbLookup.Countries));
        }

        private void RequestStates() {
            if (DbLookup.States != null) {
                OnRequestCountriesSuccess.SafeInvoke(this, new CountryArgs(DbLookup.Countries));
                return;
            }

            // Like countries, states fall back to the bundled lookup when offline.
            if (MonoSingleton<ConnectivityManager>.Instance.IsConnected()) {
                var webRequest = CreateWebRequest(ServerUrl + "lookup/statestypes");
                StartCoroutine(ProcessRequest(webRequest, ProcessStates, OnRequestStatesFailed, -1f));
            }
            else {
                ProcessLocalStates();
            }
        }

        private void ProcessLocalStates() {
            StartCoroutine(ProcessLocalStatesCoroutine());
        }

        /// <summary>
        /// Yields one frame first, so the states events never fire inside RequestStates itself.
        /// </summary>
        IEnumerator ProcessLocalStatesCoroutine() {
            yield return null;
            var textAsset = Resources.Load<TextAsset>("DB/states_lookup");
            ProcessStates(0, JSON.Parse(textAsset.text));
        }

        /// <summary>
        /// Each state's id comes from state_type, and country_id links it to a country in
        /// ProcessCountriesCoroutine. Raising OnRequestStatesSuccess is what sets statesReceived.
        /// </summary>
        private void ProcessStates (int errorCode, JSONNode data) {
            var stateList = new List<DBState>();

            var jsonNode = data["states_lookup"];
            foreach (JSONNode stateData in jsonNode.AsArray) {
                var stateId = stateData["state_type"].AsInt;
                var countryId = stateData["country_id"].AsInt;
                var state = stateData["state"];
                var status = stateData["status"].AsBool;
                var registrationTime = DateTime.Parse(stateData["register_at"]);

                stateList.Add(new DBState(stateId, state, status, registrationTime, countryId));
            }


            DbLookup.States = stateList;
            OnRequestStatesSuccess.SafeInvoke(this, new StateArgs(DbLookup.States));
        }

        /// <summary>
        /// -1 means no filter. Only the unfiltered request reads and fills the cache; any filter
        /// always queries the server. For example, RequestPostalCodes(45000) sends pc=45000 alone,
        /// and RequestPostalCodes(stateId: 14) sends only st=14.
        /// </summary>
        public void RequestPostalCodes(int code = -1, int stateId = -1) {
            if (code == -1 && stateId == -1 && DbLookup.PostalCodes != null) {
                OnRequestPostalCodesSuccess.SafeInvoke(this, new PostalCodeArgs(DbLookup.PostalCodes));
                return;
            }

            UnityWebRequest webRequest;

            if (code != -1 || stateId != -1) {
                var requestData = new List<KeyValuePair<string, string>?>();
                if (code != -1) {
                    requestData.Add(DataPair.Of("pc", code.ToString()));
                }
                if (stateId != -1) {
                    requestData.Add(DataPair.Of("st", stateId.ToString()));
                }
                webRequest = CreateWebRequest(ServerUrl + "lookup/postalcode", requestData.ToArray());
            }
            else {
                webRequest = CreateWebRequest(ServerUrl + "lookup/postalcode");
            }

            // The lambda records whether this was the unfiltered query, so ProcessPostalCodes
            // knows whether to replace the cache.
            StartCoroutine(ProcessRequest(webRequest, (errorCode, data) => ProcessPostalCodes(errorCode, data, code == -1 && stateId == -1), OnRequestPostalCodesFailed, -1f));
        }

        /// <summary>
        /// The parsed list is raised in both cases, but only an unfiltered result replaces
        /// DbLookup.PostalCodes.
        /// </summary>
        private void ProcessPostalCodes (int errorCode, JSONNode data, bool fullList) {
            var postalCodeList = new List<DBPostalCode>();

            var jsonNode = data["postalcode_data"];
            foreach (JSONNode postalCodeData in jsonNode.AsArray) {
                var id = postalCodeData["postal_code_id"].AsInt;
                var postalCode = postalCodeData["d_codigo"].AsInt;
                var district = postalCodeData["d_asenta"];
                var town = postalCodeData["D_mnpio"];
                var stateId = postalCodeData["id_estado"].AsInt;
                var state = postalCodeData["d_estado"];
                var city = postalCodeData["d_ciudad"];

                postalCodeList.Add(new DBPostalCode(id, postalCode, district, town, stateId, state, city));
            }

            if (fullList) {
                DbLookup.PostalCodes = postalCodeList;
            }
            OnRequestPostalCodesSuccess.SafeInvoke(this, new PostalCodeArgs(postalCodeList));
        }

        /// <summary>
        /// Queries the server by cct on every call; results are not cached.
        /// </summary>
        public void RequestSchoolTypes(string cct) {
            UnityWebRequest webRequest;

            var requestData = new List<KeyValuePair<string, string>?>();
            requestData.Add(DataPair.Of("cct", cct));
            webRequest = CreateWebRequest(ServerUrl + "lookup/schooltypes", requestData.ToArray());

            StartCoroutine(ProcessRequest(webRequest, ProcessSchoolTypes, OnRequestSchoolTypesFailed, -1f));
        }

        /// <summary>
        /// Copies each entry's fields as strings into a DBSchoolType and raises the whole list at
        /// once.
        /// </summary>
        private void ProcessSchoolTypes (int errorCode, JSONNode data) {
            var schoolTypeList = new List<DBSchoolType>();

            var jsonNode = data["schooltypes_lookup"];
            foreach (JSONNode schoolData in jsonNode.AsArray) {
                var cct = schoolData["cct"];
                var educationLevel = schoolData["nivel_educativo"];
                var entity = schoolData["entidad"];
                var municipal = schoolData["municipio"];
                var location = schoolData["localidad"];
                var shift = schoolData["turno"];
                var educationCenter = schoolData["centro_educativo"];
                var control = schoolData["control"];
                var address = schoolData["domicilio"];
                var exteriorNumber = schoolData["no_exterior"];
                var postalCode = schoolData["codigo_postal"];

                schoolTypeList.Add(new DBSchoolType(cct, educationLevel, entity, municipal, location, shift, educationCenter, control,
                    address, exteriorNumber, postalCode));
            }

            OnRequestSchoolTypesSuccess.SafeInvoke(this, new SchoolTypeArgs(schoolTypeList));
        }

        /// <summary>
        /// Every request in this class except the painting upload is built here: a multipart POST
        /// of the non-null pairs, with the token header. With no pairs, the form list is empty.
        /// </summary>
        private UnityWebRequest CreateWebRequest(string url, params KeyValuePair<string, string>?[] args) {
            var formData = CreateFormData(args);

            var webRequest = UnityWebRequest.Post(url, formData);
            webRequest.SetRequestHeader("X-Gallanix-App-Token", token);

            return webRequest;
        }

        /// <summary>
        /// Drops the null pairs produced by DataPair.None and logs each included key, but not its
        /// value.
        /// </summary>
        private List<IMultipartFormSection> CreateFormData(params KeyValuePair<string, string>?[] args) {
            var formData = new List<IMultipartFormSection>();

            foreach (var keyValuePair in args) {
                if (keyValuePair != null) {
                    Debug.Log(keyValuePair.Value.Key);
                    formData.Add(new MultipartFormDataSection(keyValuePair.Value.Key, keyValuePair.Value.Value));
                }
            }

            return formData;
        }

        /// <summary>
        /// Drives one request to completion, polling once per frame. A successful call gets the
        /// parsed JSON and the status code; a failed one gets ResponseErrorArgs from this method.
        /// </summary>
        private IEnumerator ProcessRequest(UnityWebRequest webRequest, Action<int, JSONNode> OnSuccesss, EventHandler<ResponseErrorArgs> OnFail, float timeout = 5) {
            webRequest.SendWebRequest();

            // The timer only runs when timeout is positive. Every call in this class passes -1f,
            // so the timeout branch is never taken there. With the default of 5, the timeout
            // events fire once after about 5 seconds of frame time, while the loop keeps waiting
            // for the request.
            var timer = timeout;

            while (!webRequest.isDone) {
                if (timer > 0f) {
                    timer -= Time.deltaTime;
                    if (timer <= 0f) {
                        if (OnFail != null) {
                            OnFail(this, new ResponseErrorArgs(TIMEOUT_ERROR, "Response Timed Out"));
                        }

                        OnTimeout.SafeInvoke(this, EventArgs.Empty);
                    }
                }

                yield return null;
            }

            // Transport and HTTP status failures raise the operation's Failed event with
            // NETWORK_ERROR and then OnNetworkError; the response body is not read.
            if (webRequest.isNetworkError || webRequest.isHttpError) {
                Debug.Log("WebRequest Error: " + webRequest.error);

                if (OnFail != null) {
                    OnFail(this, new ResponseErrorArgs(NETWORK_ERROR, "Unknown Network Error"));
                }

                OnNetworkError.SafeInvoke(this, EventArgs.Empty);
            }
            else {
                var jsonText = webRequest.downloadHandler.text;
                var data = JSON.Parse(jsonText);

                var responseCode = -1;
                // The "s" field carries the status; a missing or non-numeric value becomes -1.
                if (!int.TryParse(data["s"], out responseCode)) {
                    responseCode = -1;
                }

                // Any non-negative multiple of 100 counts as success. "200" or "0" succeed; "150"
                // fails with code 150 and the server's "m" message; -1 fails with PARSE_ERROR.
                if (responseCode >= 0 && responseCode % 100 == 0) {
                    if (OnSuccesss != null) {
                        // If the success handler throws, the request is disposed before the
                        // exception is rethrown, because the final Dispose below is then skipped.
                        // No Failed event is raised in that case.
                        try {
                            OnSuccesss(responseCode, data);
                        }
                        catch {
                            webRequest.Dispose();
                            throw;
                        }
                    }
                }
                else {
                    if (OnFail != null) {
                        if (responseCode == -1) {
                            OnFail(this, new ResponseErrorArgs(PARSE_ERROR, "Unable to Parse Response Data"));
                        }
                        else {
                            OnFail(this, new ResponseErrorArgs(responseCode, data["m"]));
                        }
                    }
                }
            }

            // Releases the request's resources on every path that completes normally.
            webRequest.Dispose();
        }
    }
}
