/*
 * Keeps player accounts on the device and three queues of work for the game server: offline
 * registrations keyed by a temporary negative id, user ids whose save state awaits upload, and
 * drawing file paths. All four collections are stored as JSON in PlayerPrefs and loaded lazily on
 * first access. Init subscribes to connectivity and server result events and starts an upload pass
 * when online, as does each reconnect. The pass sends registrations, then save-all uploads, then
 * paintings, one request at a time, waiting each frame on flags set by the result handlers.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using TelneRen.Collections;
using TelneRen.Utils;
using Gallanix.BattleSystem;
using Gallanix.LabSystem;
using Gallanix.ServerComms;

public class LocalAccountManager : MonoSingleton<LocalAccountManager>
{
    const string PLAYER_PREF_KEY = "gallanix.localaccounts";
    const string PENDING_UPLOAD_KEY = "gallanix.pendingUploads";
    const string PENDING_REGISTER_KEY = "gallanix.pendingRegistrations";
    const string PENDING_DRAWING_KEY = "gallanix.pendingDrawings";
    /// <summary>
    /// Prefix for each user's save state, followed by the user id, e.g. id -100 gives
    /// "gallanix.savestate.-100".
    /// </summary>
    const string SAVE_STATE_KEY = "gallanix.savestate.";

    /// <summary>
    /// Accounts keyed by user name, loaded from PlayerPrefs on first read.
    /// </summary>
    public SerializableDictionary<string, AccountData> AccountDict
    {
        get
        {
            if(_accountDict == null)
            {
                LoadAccounts();
            }

            return _accountDict;
        }
    }

    private SerializableDictionary<string, AccountData> _accountDict;

    /// <summary>
    /// User ids whose save state still needs a save-all upload; changes are persisted only by
    /// SaveToPlayerPrefs.
    /// </summary>
    public SerializableHashSet<int> PendingToServerSet
    {
        get
        {
            if(_pendingToServerSet == null)
            {
                LoadPendingSet();
            }

            return _pendingToServerSet;
        }
    }

    private SerializableHashSet<int> _pendingToServerSet;

    /// <summary>
    /// Registrations made offline, keyed by the temporary negative id RegisterUser gave the local
    /// account.
    /// </summary>
    public SerializableDictionary<int, RegistrationData> PendingToServerRegister
    {
        get
        {
            if(_pendingToServerRegister == null)
            {
                LoadPendingToServerRegister();
            }

            return _pendingToServerRegister;
        }
    }

    private SerializableDictionary<int, RegistrationData> _pendingToServerRegister;

    /// <summary>
    /// Local drawing file paths waiting to be sent as paintings.
    /// </summary>
    public SerializableHashSet<string> PendingDrawings
    {
        get
        {
            if(_pendingDrawings == null)
            {
                LoadPendingDrawings();
            }

            return _pendingDrawings;
        }
    }

    private SerializableHashSet<string> _pendingDrawings;

    /// <summary>
    /// Set while the upload coroutine runs, so a reconnect during a pass does not start a second
    /// one.
    /// </summary>
    private bool uploadingToServer;

    /// <summary>
    /// Result flags, cleared before each request and set by the server event handlers; the
    /// coroutine polls them each frame. If neither event of a pair arrives, the pass keeps waiting
    /// and uploadingToServer stays set.
    /// </summary>
    private bool uploadToServerSuccess;
    private bool uploadToServerFail;

    private bool registerSuccess;
    int newRegistrationUserId;
    private bool registerFailed;
    int registerFailedError;

    bool savePaintingSucces;
    bool savePaintingFailed;

    public override void Init()
    {
        base.Init();

        // Keeps this manager and its event subscriptions alive across scene loads.
        DontDestroyOnLoad(gameObject);

        MonoSingleton<ConnectivityManager>.Instance.OnConnectivityStatusChanged += HandleConnectivityChange;

        MonoSingleton<ServerCommsManager>.Instance.OnSaveAllSuccess += HandleSaveAllSuccess;
        MonoSingleton<ServerCommsManager>.Instance.OnSaveAllFailed += HandleSaveAllFailed;

        MonoSingleton<ServerCommsManager>.Instance.OnRegisterUserSuccess += HandleRegisterSuccess;
        MonoSingleton<ServerCommsManager>.Instance.OnRegisterUserFailed += HandleRegisterFailed;

        MonoSingleton<ServerCommsManager>.Instance.OnSavePaintingSuccess += HandleSavePaintingSuccess;
        MonoSingleton<ServerCommsManager>.Instance.OnSavePaintingFailed += HandleSavePaintingFailed;

        if (MonoSingleton<ConnectivityManager>.Instance.IsConnected())
        {
            UploadToServer();
        }
    }

    void UploadToServer()
    {
        if (!uploadingToServer)
        {
            uploadingToServer = true;
            StartCoroutine(UploadToServerCoroutine());
        }
    }

    IEnumerator UploadToServerCoroutine()
    {
        // ===== Registration =====

        Debug.Log("Started upload to server");

        // Keys are copied first because successful entries are removed from the dictionary inside
        // the loop.
        List<int> registerList = new List<int>(PendingToServerRegister.Keys);

        foreach (int userId in registerList)
        {
            registerSuccess = false;
            registerFailed = false;

            string sessionJson = null;

            // An offline save state stored under the temporary id goes along with the registration
            // as session JSON.
            if (PlayerPrefs.HasKey(SAVE_STATE_KEY + userId))
            {
                SaveStateManager.SessionData sessionData = JsonUtility.FromJson<SaveStateManager.SessionData>(PlayerPrefs.GetString(SAVE_STATE_KEY + userId));
                sessionData.RestoreFromSerializable();
                sessionJson = MonoSingleton<ServerCommsManager>.Instance.GetSessionJsonObject(sessionData).ToString();
            }

            RegistrationData data = PendingToServerRegister[userId];

            MonoSingleton<ServerCommsManager>.Instance.RegisterUser(data.username, data.gender, data.age, data.password,
               data.secretQuestionId, data.secretAnswer, data.countryId, data.stateId, data.lastCheckPoint, data.custom,
               data.totalMoney, data.language, new System.DateTime(data.registrationTime), data.schoolCCT, data.town, data.emojiId, data.schoolYear, sessionJson);

            Debug.Log("Sending Registration: " + data.username);

            // One request is in flight at a time; the matching handler ends this wait.
            while (!registerSuccess && !registerFailed)
            {
                yield return null;
            }

            if (registerSuccess)
            {
                RemoveFromRegistrationPending(userId);
                // The temporary id leaves both queues; its save state was sent with the
                // registration above.
                RemoveFromPending(userId);

                // Update LocalAccount
                AccountData oldUserData = AccountDict[data.username];
                // AccountData is a struct, so the entry is replaced whole, keeping name and
                // password and taking the server-issued id.
                AccountDict[data.username] = new AccountData
                {
                    password = oldUserData.password,
                    userId = newRegistrationUserId,
                    userName = oldUserData.userName
                };

                // Update player data
                if (PlayerPrefs.HasKey(SAVE_STATE_KEY + userId))
                {
                    // Moves the save state to the new id's key, e.g. from
                    // "gallanix.savestate.-100" to "gallanix.savestate.512", with name and id
                    // rewritten inside.
                    SaveStateManager.SessionData sessionData = JsonUtility.FromJson<SaveStateManager.SessionData>(PlayerPrefs.GetString(SAVE_STATE_KEY + userId));

                    sessionData.userName = data.username;
                    sessionData.userId = newRegistrationUserId;

                    PlayerPrefs.SetString(SAVE_STATE_KEY + newRegistrationUserId, JsonUtility.ToJson(sessionData));
                    PlayerPrefs.DeleteKey(SAVE_STATE_KEY + userId);
                }

                Debug.Log(string.Format("Successfully registered user: {0} -> {1}", userId, newRegistrationUserId));
            }
            else
            {
                // Error 302, which the code logs as already registered, drops the entry; any other
                // error leaves it queued for the next pass.
                if (registerFailedError == 302)
                {
                    RemoveFromRegistrationPending(userId);
                    RemoveFromPending(userId);

                    Debug.Log("Already registered");
                }
                else
                {
                    Debug.Log("Registration failed: " + registerFailedError);
                }
            }
        }

        // ===== Save All =====

        List<int> uploadList = new List<int>(PendingToServerSet);

        foreach (int userId in uploadList)
        {
            // Entries of -1 are skipped and kept; -1 is also what GetUserId returns for an unknown
            // name.
            if(userId == -1)
            {
                continue;
            }

            uploadToServerSuccess = false;
            uploadToServerFail = false;

            SaveStateManager.SessionData localSession = JsonUtility.FromJson<SaveStateManager.SessionData>(PlayerPrefs.GetString(SAVE_STATE_KEY + userId));
            localSession.RestoreFromSerializable();
            MonoSingleton<ServerCommsManager>.Instance.SaveAllData(localSession);

            while (!uploadToServerSuccess && !uploadToServerFail)
            {
                yield return null;
            }

            // On failure the id stays queued and the loop moves on to the next user.
            if (uploadToServerSuccess)
            {
                RemoveFromPending(userId);
                RemoveFromRegistrationPending(userId);
            }
            else
            {
                // Failed
                continue;
            }
        }

        // ===== Save Paintings =====

        List<string> drawingPathList = new List<string>(PendingDrawings);

        // Works on a snapshot so entries can be removed from PendingDrawings inside the loop.
        for (int i = drawingPathList.Count - 1; i >= 0; i--)
        {
            savePaintingSucces = false;
            savePaintingFailed = false;

            // A path whose file no longer exists is dropped without contacting the server.
            if (File.Exists(drawingPathList[i]))
            {
                // The path's parent folder must be a numeric user id and the file name becomes the
                // drawing name, e.g. ".../512/pic.png" gives user 512 and "pic.png"; a non-numeric
                // folder makes int.Parse throw.
                string[] pathArr = drawingPathList[i].Split(Path.DirectorySeparatorChar);

                int drawingUserId = int.Parse(pathArr[pathArr.Length - 2]);
                string drawingName = pathArr[pathArr.Length - 1];

                byte[] fileData = File.ReadAllBytes(drawingPathList[i]);

                MonoSingleton<ServerCommsManager>.Instance.SavePainting(drawingUserId.ToString(), "1", drawingName, fileData);
            }
            else
            {
                PendingDrawings.Remove(drawingPathList[i]);
                continue;
            }

            while (!savePaintingSucces && !savePaintingFailed)
            {
                yield return null;
            }

            // Only a confirmed upload deletes the local file; a failure keeps both the file and
            // its queue entry for the next pass.
            if (savePaintingSucces)
            {
                if (File.Exists(drawingPathList[i]))
                {
                    File.Delete(drawingPathList[i]);
                }

                if (PendingDrawings.Contains(drawingPathList[i]))
                {
                    PendingDrawings.Remove(drawingPathList[i]);
                }
            }
            else
            {
                // Failed
                continue;
            }
        }

        // Reached only after all three stages complete, which lets the next UploadToServer call
        // start a new pass.
        uploadingToServer = false;

        Debug.Log("No more pending uploads");
    }


    /// <summary>
    /// These queue edits stay in memory until SaveToPlayerPrefs runs.
    /// </summary>
    public void AddToPendingDrawings(string path)
    {
        if(!PendingDrawings.Contains(path))
        {
            PendingDrawings.Add(path);
        }
    }

    public void AddToPending(int userId)
    {
        if(!PendingToServerSet.Contains(userId))
        {
            PendingToServerSet.Add(userId);
        }
    }

    public void RemoveFromPending(int userId)
    {
        if(PendingToServerSet.Contains(userId))
        {
            PendingToServerSet.Remove(userId);
        }
    }

    /// <summary>
    /// An id already queued keeps its existing data; the new data is ignored.
    /// </summary>
    public void AddToRegistrationPending(int userId, RegistrationData registrationData)
    {
        if(!PendingToServerRegister.ContainsKey(userId))
        {
            PendingToServerRegister.Add(userId, registrationData);
        }
    }

    public void RemoveFromRegistrationPending(int userId)
    {
        if (PendingToServerRegister.ContainsKey(userId))
        {
            PendingToServerRegister.Remove(userId);
        }
    }

    /// <summary>
    /// Looks up the user name as a key in AccountDict.
    /// </summary>
    public bool UserIdExists(string userName)
    {
        return AccountDict.ContainsKey(userName);
    }

    public bool CheckUserLogin(string userName, string password)
    {
        if(!UserIdExists(userName))
        {
            return false;
        }

        AccountData localAccount = AccountDict[userName];

        // Plain string comparison against the password stored for that name.
        return localAccount.password == password;
    }

    public AccountData GetUserAccount(string userName)
    {
        if(UserIdExists(userName))
        {
            return AccountDict[userName];
        }

        // An unknown name yields a default AccountData: null name and password, id 0.
        return new AccountData();
    }

    public int GetUserId(string userName)
    {
        if(!UserIdExists(userName))
        {
            return -1;
        }

        return AccountDict[userName].userId;
    }

    /// <summary>
    /// Inserts or overwrites the entry for the name; nothing is written to PlayerPrefs until
    /// SaveToPlayerPrefs.
    /// </summary>
    public void AddUser(string userName, string password, int userId)
    {
        if(UserIdExists(userName))
        {
            AccountDict[userName] = new AccountData
            {
                userName = userName,
                password = password,
                userId = userId
            };
        }
        else
        {
            AccountDict.Add(userName, new AccountData
            {
                userName = userName,
                password = password,
                userId = userId
            });
        }
    }

    /// <summary>
    /// Creates a local account and queues its registration for the server, then saves everything to
    /// PlayerPrefs at once.
    /// </summary>
    public void RegisterUser(string username, string gender, int age, string password, int secretQuestionId, string secretAnswer,
        int countryId = -1, int stateId = -1, string lastCheckPoint = null, string custom = null,
        int totalMoney = -1, string language = null, string schoolCCT = null, string town = null,
        int emojiId = 1, int schoolYear = -1)
    {
        RegistrationData data = new RegistrationData
        {
            username = username,
            gender = gender,
            age = age,
            password = password,
            secretQuestionId = secretQuestionId,
            secretAnswer = secretAnswer,
            countryId = countryId,
            stateId = stateId,
            lastCheckPoint = lastCheckPoint,
            custom = custom,
            totalMoney = totalMoney,
            language = language,
            registrationTime = System.DateTime.Now.Ticks,
            schoolCCT = schoolCCT,
            town = town,
            emojiId = emojiId,
            schoolYear = schoolYear
        };

        // The temporary id starts at -100 and each later offline registration takes one below the
        // lowest queued id: -100, -101, -102. Once the queue empties, the next one starts again at
        // -100.
        AccountDict.Add(username, new AccountData
        {
            userName = username,
            password = password,
            userId = PendingToServerRegister.Count > 0 ? PendingToServerRegister.Keys.Min() - 1 : -100
        });

        // The account goes into the registration queue here, not into PendingToServerSet.
        AddToRegistrationPending(AccountDict[username].userId, data);

        SaveToPlayerPrefs();
    }

    /// <summary>
    /// Writes all four collections as JSON and flushes PlayerPrefs to storage.
    /// </summary>
    public void SaveToPlayerPrefs()
    {
        PlayerPrefs.SetString(PLAYER_PREF_KEY, JsonUtility.ToJson(AccountDict));
        PlayerPrefs.SetString(PENDING_UPLOAD_KEY, JsonUtility.ToJson(PendingToServerSet));
        PlayerPrefs.SetString(PENDING_REGISTER_KEY, JsonUtility.ToJson(PendingToServerRegister));
        PlayerPrefs.SetString(PENDING_DRAWING_KEY, JsonUtility.ToJson(PendingDrawings));

        PlayerPrefs.Save();
    }

    /// <summary>
    /// With no stored key, each loader starts an empty collection.
    /// </summary>
    private void LoadAccounts()
    {
        if (PlayerPrefs.HasKey(PLAYER_PREF_KEY))
        {
            _accountDict = JsonUtility.FromJson<SerializableDictionary<string, AccountData>>(PlayerPrefs.GetString(PLAYER_PREF_KEY));
        }
        else
        {
            _accountDict = new SerializableDictionary<string, AccountData>();
        }
    }

    private void LoadPendingSet()
    {
        if (PlayerPrefs.HasKey(PENDING_UPLOAD_KEY))
        {
            _pendingToServerSet = JsonUtility.FromJson<SerializableHashSet<int>>(PlayerPrefs.GetString(PENDING_UPLOAD_KEY));
        }
        else
        {
            _pendingToServerSet = new SerializableHashSet<int>();
        }
    }

    private void LoadPendingToServerRegister()
    {
        if (PlayerPrefs.HasKey(PENDING_REGISTER_KEY))
        {
            _pendingToServerRegister = JsonUtility.FromJson<SerializableDictionary<int, RegistrationData>>(PlayerPrefs.GetString(PENDING_REGISTER_KEY));
        }
        else
        {
            _pendingToServerRegister = new SerializableDictionary<int, RegistrationData>();
        }
    }
    private void LoadPendingDrawings()
    {
        if (PlayerPrefs.HasKey(PENDING_DRAWING_KEY))
        {
            _pendingDrawings = JsonUtility.FromJson<SerializableHashSet<string>>(PlayerPrefs.GetString(PENDING_DRAWING_KEY));
        }
        else
        {
            _pendingDrawings = new SerializableHashSet<string>();
        }
    }

    /// <summary>
    /// Runs on both pause and resume and saves either way.
    /// </summary>
    private void OnApplicationPause(bool pause)
    {
        SaveToPlayerPrefs();
    }

    /// <summary>
    /// Quit cleanup saves the same way a pause does.
    /// </summary>
    public override void OnApplicationQuitCleanup()
    {
        SaveToPlayerPrefs();
    }

    /// <summary>
    /// Only a change to connected starts a pass; losing connection does not stop a running one.
    /// </summary>
    private void HandleConnectivityChange(bool connected)
    {
        if (connected)
        {
            UploadToServer();
        }
    }

    private void HandleSaveAllSuccess(object sender, System.EventArgs args)
    {
        uploadToServerSuccess = true;
    }

    private void HandleSaveAllFailed(object sender, ResponseErrorArgs args)
    {
        uploadToServerFail = true;
    }

    /// <summary>
    /// Keeps the server-issued id for the coroutine to apply once it sees the success flag.
    /// </summary>
    private void HandleRegisterSuccess(object sender, RegisterUserArgs args)
    {
        registerSuccess = true;
        newRegistrationUserId = args.UserId;
    }

    /// <summary>
    /// Stores the error code so the coroutine can treat 302 differently from other failures.
    /// </summary>
    private void HandleRegisterFailed(object sender, ResponseErrorArgs args)
    {
        registerFailed = true;
        registerFailedError = args.ErrorCode;
    }

    private void HandleSavePaintingSuccess(object sender, SavePaintingArgs args)
    {
        savePaintingSucces = true;
    }

    private void HandleSavePaintingFailed(object sender, ResponseErrorArgs args)
    {
        savePaintingFailed = true;
    }

    /// <summary>
    /// Serializable so JsonUtility can store it; as a struct, dictionary values are copies and must
    /// be reassigned to change.
    /// </summary>
    [System.Serializable]
    public struct AccountData
    {
        public string userName;
        public string password;
        public int userId;
    }

    [System.Serializable]
    public struct RegistrationData
    {
        public string username;
        public string gender;
        public int age;
        public string password;
        public int secretQuestionId;
        public string secretAnswer;

        public int countryId;
        public int stateId;
        public string lastCheckPoint;
        public string custom;
        public int totalMoney;
        public string language;
        /// <summary>
        /// Registration time kept as DateTime ticks and turned back into a DateTime when sent.
        /// </summary>
        public long registrationTime;
        public string schoolCCT;
        public string town;
        public int emojiId;
        public int schoolYear;
    }
}
