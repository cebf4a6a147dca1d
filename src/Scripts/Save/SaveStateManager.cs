/*
 * Keeps one player's progress in a SessionData object and moves it between three places: the live
 * game state in PlayerDataManager, the server, and a local PlayerPrefs copy.
 * SetStateFromSessionArgs and LoadLocally fill the session and then push it into PlayerDataManager
 * through SetInfoToPlayerDataManager. Every save path first pulls the live state back with
 * GetInfoFromPlayerDataManager, so in-game changes only reach a save through that step. Save,
 * application pause and quit all follow the same rule: when connected, send to the server and then
 * store locally; when offline, store locally and mark the user as pending for a later upload.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gallanix.BattleSystem;
using Gallanix.LabSystem;
using Gallanix.ServerComms;
using I2.Loc;
using TelneRen.SimpleJSON;
using TelneRen.Utils;
using UnityEngine;

public class SaveStateManager : MonoSingleton<SaveStateManager>
{
    /// <summary>
    /// Account-level values; emojiId and schoolYear are copied to and from PlayerDataManager along
    /// with money and language.
    /// </summary>
    [Serializable]
    public struct UserData
    {
        public int totalMoney;
        public string languageCode;
        public string avatarCustomization;
        public int emojiId;
        public string schoolYear;
    }

    [Serializable]
    public struct ProductElement
    {
        /// <summary>
        /// Numeric part of the ingredient id: "IN_07" is stored as 7 and rebuilt with two-digit
        /// padding when loaded.
        /// </summary>
        public int ID;
        public int levelId;
        public int amount;
    }

    [Serializable]
    public struct IngredientElement
    {
        /// <summary>
        /// Numeric part of the ingredient id: "IN_07" is stored as 7 and rebuilt with two-digit
        /// padding when loaded.
        /// </summary>
        public int ID;
        public int levelId;
        public int amount;
    }

    [Serializable]
    public struct MonsterElement
    {
        /// <summary>
        /// Numeric part of the monster id, rebuilt as "M_" plus two digits on load.
        /// </summary>
        public int ID;
        public string bestiaryInfoPurchased;
    }

    [Serializable]
    public struct AssetElement
    {
        /// <summary>
        /// Server-side group id, mapped from a closet position through SkinToServerIds (position 0
        /// becomes 6, for example).
        /// </summary>
        public int groupId;
        public List<int> idList;
    }

    [Serializable]
    public struct CombinationElement
    {
        public string ingredientId1;
        public string ingredientId2;
        public string productId;
    }

    [Serializable]
    public struct CustomizationElement
    {
        public string ID;
        /// <summary>
        /// Four floats per feature; the defaults below fill it as RGBA values in the 0–1 range.
        /// </summary>
        public Vector4 elementData;
    }

    [Serializable]
    public struct PaintElement
    {
        public int paintId;
        public string paintName;
    }

    /// <summary>
    /// Used as a dictionary value keyed by sceneName, so only one checkpoint per scene survives.
    /// </summary>
    [Serializable]
    public struct CheckpointInfo
    {
        public string sceneName;
        public int chunkIndex;
        public int checkPointId;

        public CheckpointInfo(string sceneName, int chunkIndex, int checkPointId)
        {
            this.sceneName = sceneName;
            this.chunkIndex = chunkIndex;
            this.checkPointId = checkPointId;
        }
    }

    /// <summary>
    /// Serializable snapshot of the whole player state; the dictionaries are mirrored into private
    /// lists because JsonUtility does not serialize Dictionary fields.
    /// </summary>
    [Serializable]
    public class SessionData
    {
        public int userId;
        public string userName;
        public UserData userData;
        public List<CustomizationElement> customizationList;
        public List<IngredientElement> ingredientList;
        public List<ProductElement> productList;
        public List<MonsterElement> monsterList;
        public List<AssetElement> assetList;
        public List<string> recipeList;
        public float sessionTimeSeconds;
        public DateTime lastSaveTime;
        /// <summary>
        /// Each entry is "ingredient1,ingredient2,product" as built by AddPendingCombination; the
        /// list is replaced with an empty one after each server save.
        /// </summary>
        public List<string> pendingCombinationsList;
        /// <summary>
        /// Copied unchanged from the server and into PlayerDataManager.
        /// </summary>
        public string levelPicturesEnabled;

        /// <summary>
        /// Serialized mirror of paintDict; it only matches the dictionary right after
        /// ConvertToSerializable or before RestoreFromSerializable.
        /// </summary>
        [SerializeField]
        private List<PaintElement> paintsList;
        public Dictionary<int, PaintElement> paintDict;

        [SerializeField]
        private List<CheckpointInfo> checkPointList;
        /// <summary>
        /// Keyed by scene name, so a second checkpoint for the same scene replaces nothing and is
        /// dropped on restore.
        /// </summary>
        public Dictionary<string, CheckpointInfo> checkPointDict;

        /// <summary>
        /// Starts every collection empty so later Clear and Add calls never hit a null list; userId
        /// -1 means no user is loaded.
        /// </summary>
        public SessionData()
        {
            userId = -1;
            userData = new UserData();
            customizationList = new List<CustomizationElement>();
            ingredientList = new List<IngredientElement>();
            productList = new List<ProductElement>();
            monsterList = new List<MonsterElement>();
            assetList = new List<AssetElement>();
            recipeList = new List<string>();
            paintsList = new List<PaintElement>();
            paintDict = new Dictionary<int, PaintElement>();
            checkPointList = new List<CheckpointInfo>();
            checkPointDict = new Dictionary<string, CheckpointInfo>();
            pendingCombinationsList = new List<string>();
            levelPicturesEnabled = string.Empty;
        }

        /// <summary>
        /// Must run before JsonUtility.ToJson, otherwise the stored lists would hold the previous
        /// contents of the dictionaries.
        /// </summary>
        public void ConvertToSerializable()
        {
            paintsList.Clear();
            foreach (var keyval in paintDict)
            {
                paintsList.Add(keyval.Value);
            }

            checkPointList.Clear();
            foreach (var keyval in checkPointDict)
            {
                checkPointList.Add(keyval.Value);
            }
        }

        /// <summary>
        /// Must run after JsonUtility.FromJson to rebuild the lookups from the deserialized lists.
        /// </summary>
        public void RestoreFromSerializable()
        {
            paintDict.Clear();
            foreach (PaintElement item in paintsList)
            {
                // When two entries share a key, the first one in the list is kept and later ones
                // are skipped.
                if (!paintDict.ContainsKey(item.paintId))
                {
                    paintDict.Add(item.paintId, item);
                }
            }

            checkPointDict.Clear();
            foreach (CheckpointInfo item in checkPointList)
            {
                if (!checkPointDict.ContainsKey(item.sceneName))
                {
                    checkPointDict.Add(item.sceneName, item);
                }
            }
        }

        /// <summary>
        /// Rebuilds paintDict from the server array, reading "paint_id" as the key and "paint_url"
        /// as the stored name.
        /// </summary>
        public void SetPaintList(JSONArray paintsArr)
        {
            paintDict.Clear();
            foreach (JSONNode painting in paintsArr)
            {
                PaintElement paintElem = new PaintElement
                {
                    paintId = painting["paint_id"].AsInt,
                    paintName = painting["paint_url"]
                };
                paintDict.Add(paintElem.paintId, paintElem);
            }
        }

        /// <summary>
        /// Fills the checkpoint list from a JSON array string and then adds each entry to
        /// checkPointDict. SetStateFromSessionArgs calls it on a freshly built SessionData, so the
        /// dictionary starts out empty there.
        /// </summary>
        public void SetCheckpoints(string checkpointsJSON)
        {
            // A null or empty string produces no checkpoints rather than a parse attempt.
            if (string.IsNullOrEmpty(checkpointsJSON))
            {
                checkPointList = new List<CheckpointInfo>();
            }
            else
            {
                try
                {
                    checkPointList = new List<CheckpointInfo>();
                    // Each array element is re-serialized to text so that JsonUtility can map its
                    // fields onto CheckpointInfo by name.
                    foreach (JSONNode checkpoint in JSONNode.Parse(checkpointsJSON))
                    {
                        checkPointList.Add(JsonUtility.FromJson<CheckpointInfo>(checkpoint.ToString()));
                    }
                }
                catch (Exception e)
                {
                    // Any parse failure drops every checkpoint, including ones already read,
                    // because the list is replaced with an empty one.
                    Debug.LogError("Checkpoint info corrupted, generating new checkpoint info. Error: " + e);
                    checkPointList = new List<CheckpointInfo>();
                }
            }

            foreach (CheckpointInfo checkpointInfo in checkPointList)
            {
                checkPointDict.Add(checkpointInfo.sceneName, checkpointInfo);
            }
        }
    }

    /// <summary>
    /// Setting this flag makes the next Update run one offline-style local save; the flag is
    /// cleared before saving so the save runs only once.
    /// </summary>
    public bool save;

    public static readonly List<int> MonstersRequiredToUnlockLevel = new List<int> { 0, 5, 10, 15, 20 };

    /// <summary>
    /// The position in this array pairs each feature with defaultColors at the same index and with
    /// the index of the skinFeatures array.
    /// </summary>
    private readonly string[] CustomizationFeatures = { "accesorio", "cabello", "camiseta", "pantalones", "zapato", "ajolote", "piel" };
    /// <summary>
    /// Position i is the closet key used in PlayerDataManager and the value is the server group id.
    /// IndexOf reverses the mapping on load: 6 maps back to 0.
    /// </summary>
    private readonly List<int> SkinToServerIds = new List<int> { 6, 1, 2, 7, 3, 5, 4 };

    private SessionData _playerSessionData;

    /// <summary>
    /// Seven colors built from 0–255 channel values divided by 255, for example 255/255 = 1.0, each
    /// with alpha 1.
    /// </summary>
    private Vector4[] defaultColors = { new Vector4(255.0f / 255, 142.0f / 255, 2.0f / 255, 1.0f), new Vector4(51.0f / 255, 32.0f / 255, 16.0f / 255, 1.0f),
        new Vector4(153.0f / 255, 244.0f / 255, 104.0f / 255, 1.0f), new Vector4(127.0f / 255, 143.0f / 255, 160.0f / 255, 1.0f),
        new Vector4(61.0f / 255, 61.0f / 255, 52.0f / 255, 1.0f), new Vector4(0.0f / 255, 234.0f / 255, 234.0f / 255, 1.0f),
        new Vector4(0.0f / 255, 0.0f / 255, 0.0f / 255, 1.0f)};

    public SessionData PlayerSessionData
    {
        get
        {
            // Lazily creates an empty session with userId -1, so callers never receive null.
            if (_playerSessionData == null)
            {
                _playerSessionData = new SessionData
                {
                    userId = -1
                };
            }

            return _playerSessionData;
        }
        set
        {
            _playerSessionData = value;
        }
    }

    public override void Init()
    {
        base.Init();
        // Keeps the manager alive across scene loads so the session and the timer persist.
        DontDestroyOnLoad(this);
    }

    private void OnEnable()
    {
        // Subscribes only when the server manager already exists; otherwise none of these handlers
        // will fire for this enable.
        if (ServerCommsManager.Instance != null)
        {
            ServerCommsManager.Instance.OnSavePaintingSuccess += HandlePaintSuccess;
            ServerCommsManager.Instance.OnSavePaintingFailed += HandlePaintFailed;
            ServerCommsManager.Instance.OnSaveAllSuccess += HandleSaveAllSuccess;
            ServerCommsManager.Instance.OnRestartItemsSuccess += OnResetItemsSuccess;
            ServerCommsManager.Instance.OnRestartItemsFailed += OnResetItemsFailed;
        }
    }

    private void OnDisable()
    {
        if (ServerCommsManager.Instance != null)
        {
            ServerCommsManager.Instance.OnSavePaintingSuccess -= HandlePaintSuccess;
            ServerCommsManager.Instance.OnSavePaintingFailed -= HandlePaintFailed;
            ServerCommsManager.Instance.OnSaveAllSuccess -= HandleSaveAllSuccess;
            ServerCommsManager.Instance.OnRestartItemsSuccess -= OnResetItemsSuccess;
            ServerCommsManager.Instance.OnRestartItemsFailed -= OnResetItemsFailed;
        }
    }

    private void HandlePaintSuccess(object sender, EventArgs args)
    {
        Debug.Log("Paint save sucess");
    }

    private void HandlePaintFailed(object sender, ResponseErrorArgs args)
    {
        Debug.Log("Paint error: " + args.ErrorMessage);
    }

    public void OnResetItemsSuccess(object sender, EventArgs args)
    {
        Debug.Log("Reset items success");
    }

    public void OnResetItemsFailed(object sender, ResponseErrorArgs args)
    {
        Debug.Log("Reset items error: " + args.ErrorMessage);
    }

    private void HandleSaveAllSuccess(object sender, EventArgs args)
    {
        // A confirmed full save clears this user's pending-upload mark, which was set by
        // SaveLocally(true).
        LocalAccountManager.Instance.RemoveFromPending(PlayerSessionData.userId);
    }

    private void Update()
    {
        // Play time accumulates only while a user is loaded, and SaveToServer resets it to zero
        // after each upload.
        if (PlayerSessionData.userId != -1)
        {
            PlayerSessionData.sessionTimeSeconds += Time.deltaTime;
        }
        
        if (save)
        {
            save = false;
            SaveLocally(true);
        }
    }

    private void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            // On pause, a connected device uploads and stores locally without a pending mark; an
            // offline device stores locally and marks the user pending.
            if (ConnectivityManager.Instance.IsConnected())
            {
                SaveToServer();
                SaveLocally(false);
            }
            else
            {
                SaveLocally(true);
            }
        }
    }

    public override void OnApplicationQuitCleanup()
    {
        if (ConnectivityManager.Instance.IsConnected())
        {
            SaveToServer();
            SaveLocally(false);
        }
        else
        {
            SaveLocally(true);
        }
    }

    public void ResetSessionData()
    {
        // The id and name are captured before the reset so the new blank session still belongs to
        // the same user.
        int currentUserId = PlayerSessionData.userId;
        string currentUserName = PlayerSessionData.userName;
        PlayerDataManager.Instance.ResetAll();
        PlayerSessionData = new SessionData
        {
            userId = -1
        };
        PlayerSessionData.userId = currentUserId;
        PlayerSessionData.userName = currentUserName;
        PlayerSessionData.customizationList.Clear();
        PlayerSessionData.assetList.Clear();
        // Gives the blank session the default color for each customization feature.
        for (int i = 0; i < CustomizationFeatures.Length; i++)
        {
            CustomizationElement element = new CustomizationElement
            {
                ID = CustomizationFeatures[i],
                elementData = defaultColors[i]
            };
            PlayerSessionData.customizationList.Add(element);
        }

        // Pushes the blank session into PlayerDataManager; the saves below then read that reset
        // state back.
        SetInfoToPlayerDataManager();

        if (ConnectivityManager.Instance.IsConnected())
        {
            SaveToServer();
            // When connected, the server is also asked to restart the user's items; offline, only
            // the pending local save records the reset.
            ServerCommsManager.Instance.RestartItems(PlayerSessionData.userId.ToString());
            SaveLocally(false);
        }
        else
        {
            SaveLocally(true);
        }
    }

    public void SaveDrawing(string level, byte[] drawingByteArr, int curTime)
    {
        // Without a loaded user there is no id to upload or file under, so nothing is stored.
        if (PlayerSessionData.userId == -1)
        {
            Debug.LogWarning("Can't save to server because the user has not been requested.");
            return;
        }

        if (ConnectivityManager.Instance.IsConnected())
        {
            ServerCommsManager.Instance.SavePainting(PlayerSessionData.userId.ToString(), level, curTime + ".png", drawingByteArr);
        }
        else if (Application.isMobilePlatform || Application.isEditor)
        {
            // Offline drawings on mobile or in the editor go to a per-user folder under
            // persistentDataPath named after the PlayerDataManager user id, with curTime as the
            // file name; on other offline platforms nothing is written.
            string path = Application.persistentDataPath + Path.DirectorySeparatorChar + "Drawings" + Path.DirectorySeparatorChar + PlayerDataManager.Instance.userId;
            string filename = (path + Path.DirectorySeparatorChar + curTime + ".png");
            Directory.CreateDirectory(path);
            File.WriteAllBytes(filename, drawingByteArr);
            // Records the file path so it can be uploaded later.
            LocalAccountManager.Instance.AddToPendingDrawings(filename);
            Debug.Log("Saved Mesh to:" + filename);
        }
    }

    private void GetInfoFromPlayerDataManager()
    {
        // Copies live game state back into the session; every save path runs this first so that
        // the snapshot is current.
        PlayerSessionData.userData.totalMoney = PlayerDataManager.Instance.CurrencyAmount;
        PlayerSessionData.userData.languageCode = LocalizationManager.CurrentLanguageCode;
        PlayerSessionData.userData.schoolYear = PlayerDataManager.Instance.SchoolYear;

        // If the avatar string is null, the existing customization list stays as it was.
        if (PlayerDataManager.Instance.AvatarSerializedFeatures != null)
        {
            if (JSONNode.Parse(PlayerDataManager.Instance.AvatarSerializedFeatures) != null)
            {
                // The features are read by position, and each one gets its ID from
                // CustomizationFeatures at the same index.
                JSONArray skinFeaturesArr = JSONNode.Parse(PlayerDataManager.Instance.AvatarSerializedFeatures)["skinFeatures"].AsArray;
                PlayerSessionData.customizationList.Clear();
                for (int i = 0; i < skinFeaturesArr.Count; i++)
                {
                    CustomizationElement element = new CustomizationElement
                    {
                        ID = CustomizationFeatures[i],
                        elementData = new Vector4(skinFeaturesArr[i]["x"].AsFloat, skinFeaturesArr[i]["y"].AsFloat, skinFeaturesArr[i]["z"].AsFloat, skinFeaturesArr[i]["w"].AsFloat)
                    };
                    PlayerSessionData.customizationList.Add(element);
                }
            }
        }

        PlayerSessionData.assetList.Clear();
        foreach (var pair in PlayerDataManager.Instance.ClosetItems)
        {
            // Converts each closet position to its server group id; for example, key 0 becomes
            // groupId 6.
            AssetElement element = new AssetElement
            {
                groupId = SkinToServerIds[pair.Key],
                idList = new List<int>(pair.Value)
            };
            PlayerSessionData.assetList.Add(element);
        }

        PlayerSessionData.ingredientList.Clear();
        foreach (KeyValuePair<IngredientData, int> pair in PlayerDataManager.Instance.Ingredients)
        {
            // Takes the number after the underscore: "IN_12" gives 12. levelId is always written
            // as 1 here.
            IngredientElement element = new IngredientElement
            {
                ID = int.Parse(pair.Key.ID.Split('_')[1]),
                levelId = 1,
                amount = pair.Value
            };
            PlayerSessionData.ingredientList.Add(element);
        }

        PlayerSessionData.productList.Clear();
        foreach (KeyValuePair<ProductData, int> pair in PlayerDataManager.Instance.Products)
        {
            ProductElement element = new ProductElement
            {
                ID = int.Parse(pair.Key.ID.Split('_')[1]),
                levelId = 1,
                amount = pair.Value
            };
            PlayerSessionData.productList.Add(element);
        }

        PlayerSessionData.monsterList.Clear();
        // Each monster's purchased bestiary value is read from the matching dictionary entry.
        foreach (MonsterData monster in PlayerDataManager.Instance.CapturedMonsterSet)
        {
            MonsterElement element = new MonsterElement
            {
                ID = int.Parse(monster.ID.Split('_')[1]),
                bestiaryInfoPurchased = PlayerDataManager.Instance.CapturedMonsterBestiaryDict[monster]
            };
            PlayerSessionData.monsterList.Add(element);
        }

        PlayerSessionData.recipeList.Clear();
        foreach (var recipe in PlayerDataManager.Instance.BoughtRecipesSet)
        {
            // Keeps only the part after the underscore, so "PR_05" is stored as "05".
            PlayerSessionData.recipeList.Add(recipe.Split('_')[1]);
        }
    }

    private void SetInfoToPlayerDataManager()
    {
        Debug.Log("SetInfoToPlayerDataManager");
        // Clears PlayerDataManager first so the Add calls below rebuild the state instead of
        // adding to old totals.
        PlayerDataManager.Instance.ResetAll();
        PlayerDataManager.Instance.userName = PlayerSessionData.userName;
        PlayerDataManager.Instance.userId = PlayerSessionData.userId;
        PlayerDataManager.Instance.emojiId = PlayerSessionData.userData.emojiId;
        PlayerDataManager.Instance.SchoolYear = PlayerSessionData.userData.schoolYear;
        LocalizationManager.CurrentLanguageCode = PlayerSessionData.userData.languageCode;
        PlayerDataManager.Instance.CurrencyAmount = PlayerSessionData.userData.totalMoney;

        // Rebuilds the avatar JSON as {"skinFeatures":[{x,y,z,w},...]}, the same shape
        // GetInfoFromPlayerDataManager parses.
        JSONObject skinFeaturesJO = new JSONObject();
        JSONArray skinFeaturesArr = new JSONArray();
        Debug.Log("SessionData.userData.customList: " + PlayerSessionData.customizationList);
        foreach (CustomizationElement element in PlayerSessionData.customizationList)
        {
            JSONObject featureJO = new JSONObject
            {
                ["x"] = element.elementData.x,
                ["y"] = element.elementData.y,
                ["z"] = element.elementData.z,
                ["w"] = element.elementData.w
            };

            skinFeaturesArr.Add(featureJO);
        }

        skinFeaturesJO["skinFeatures"] = skinFeaturesArr;
        PlayerDataManager.Instance.AvatarSerializedFeatures = skinFeaturesJO.ToString();

        foreach (AssetElement element in PlayerSessionData.assetList)
        {
            // Converts the server group id back to its closet position with IndexOf and replaces
            // or adds that position's set.
            if (PlayerDataManager.Instance.ClosetItems.ContainsKey(SkinToServerIds.IndexOf(element.groupId)))
            {
                PlayerDataManager.Instance.ClosetItems[SkinToServerIds.IndexOf(element.groupId)] = new HashSet<int>(element.idList);
            }
            else
            {
                PlayerDataManager.Instance.ClosetItems.Add(SkinToServerIds.IndexOf(element.groupId), new HashSet<int>(element.idList));
            }
        }

        foreach (IngredientElement element in PlayerSessionData.ingredientList)
        {
            // Rebuilds the full id with two-digit padding, so 7 becomes "IN_07"; ids that do not
            // resolve are skipped.
            IngredientData ingredient = IngredientManager.Instance.GetIngredientFromID("IN_" + element.ID.ToString("00"), false);
            if (ingredient != null)
            {
                PlayerDataManager.Instance.AddIngredient(ingredient, element.amount);
            }
        }

        foreach (ProductElement element in PlayerSessionData.productList)
        {
            ProductData product = ProductManager.Instance.GetProductFromId("PR_" + element.ID.ToString("00"));
            if (product != null)
            {
                PlayerDataManager.Instance.AddProduct(product, element.amount);
            }
        }

        foreach (MonsterElement element in PlayerSessionData.monsterList)
        {
            // Both the set and the bestiary dictionary are filled together, keeping them in step
            // for the next save.
            MonsterData monster = MonsterManager.Instance.GetMonsterFromId("M_" + element.ID.ToString("00"));
            if (monster != null)
            {
                PlayerDataManager.Instance.CapturedMonsterSet.Add(monster);
                PlayerDataManager.Instance.CapturedMonsterBestiaryDict.Add(monster, element.bestiaryInfoPurchased);
            }
        }

        // Only the paint names, which are read from "paint_url", reach PlayerDataManager.
        foreach (KeyValuePair<int, PaintElement> keyvalue in PlayerSessionData.paintDict)
        {
            PlayerDataManager.Instance.DrawingList.Add(keyvalue.Value.paintName);
        }

        for (int i = 0; i < PlayerSessionData.recipeList.Count; i++)
        {
            // Server ids may lack padding: "5" is rewritten in place to "05" so that it forms
            // "PR_05".
            if (PlayerSessionData.recipeList[i].Length == 1)
            {
                PlayerSessionData.recipeList[i] = "0" + PlayerSessionData.recipeList[i];
            }

            PlayerDataManager.Instance.BoughtRecipesSet.Add("PR_" + PlayerSessionData.recipeList[i]);
        }

        PlayerDataManager.Instance.levelPicturesEnabled = PlayerSessionData.levelPicturesEnabled;
    }

    public void SetStateFromSessionArgs(SessionArgs sessionArgs)
    {
        // Starts from a fresh session so nothing from a previous user or load carries over.
        PlayerSessionData = new SessionData();

        PlayerSessionData.userId = sessionArgs.UserData.UserId;
        PlayerSessionData.userName = sessionArgs.UserData.Username;
        PlayerSessionData.userData = new UserData
        {
            languageCode = sessionArgs.UserData.Language,
            totalMoney = sessionArgs.UserData.TotalMoney,
            emojiId = sessionArgs.UserData.EmojiId
        };
        PlayerSessionData.levelPicturesEnabled = sessionArgs.UserData.LevelPoint;

        PlayerSessionData.customizationList = new List<CustomizationElement>();
        // Stays true unless at least one custom feature is read; the defaults are then used.
        bool init = true;
        if (sessionArgs.UserData.Custom != null)
        {
            for (var i = 0; i < sessionArgs.UserData.Custom.Count; i++)
            {
                JSONNode customData = sessionArgs.UserData.Custom[i];
                // Reading stops at the first entry without a "feature" key, and the entries read
                // before it are kept.
                if (customData["feature"] == null)
                {
                    break;
                }

                // The w component is read as an integer and any value of 0 or below becomes 1.
                CustomizationElement element = new CustomizationElement
                {
                    ID = customData["feature"],
                    elementData = new Vector4(customData["x"].AsFloat, customData["y"].AsFloat, customData["z"].AsFloat, customData["w"].AsInt <= 0 ? 1 : customData["w"].AsInt)
                };
                PlayerSessionData.customizationList.Add(element);
                init = false;
            }
        }

        if (init)
        {
            PlayerSessionData.customizationList.Clear();
            for (int i = 0; i < CustomizationFeatures.Length; i++)
            {
                CustomizationElement element = new CustomizationElement
                {
                    ID = CustomizationFeatures[i],
                    elementData = defaultColors[i]
                };
                PlayerSessionData.customizationList.Add(element);
            }
        }

        PlayerSessionData.ingredientList.Clear();
        foreach (JSONNode item in sessionArgs.Items)
        {
            // levelId is not set here, so it stays 0 until GetInfoFromPlayerDataManager writes 1
            // on the next save.
            IngredientElement element = new IngredientElement
            {
                ID = (int)item["ingredient_id"],
                amount = item["amount"].AsInt
            };
            PlayerSessionData.ingredientList.Add(element);
        }

        PlayerSessionData.productList.Clear();
        foreach (JSONNode item in sessionArgs.Products)
        {
            ProductElement element = new ProductElement
            {
                ID = (int)item["product_id"],
                amount = (int)item["amount"]
            };
            PlayerSessionData.productList.Add(element);
        }

        PlayerSessionData.monsterList.Clear();
        foreach (JSONNode monster in sessionArgs.Monsters)
        {
            MonsterElement monsterElement = new MonsterElement
            {
                ID = monster["monster_id"].AsInt,
                bestiaryInfoPurchased = monster["bestiario"]
            };
            PlayerSessionData.monsterList.Add(monsterElement);
        }

        PlayerSessionData.assetList.Clear();
        foreach (JSONNode asset in sessionArgs.Assets)
        {
            // The "color" value is a comma-separated list of integers, so "3,5,9" becomes [3,5,9];
            // every piece must parse as an int.
            AssetElement element = new AssetElement
            {
                groupId = asset["asset_id"].AsInt,
                idList = asset["color"].Value.Split(',').Select(int.Parse).ToList()
            };
            PlayerSessionData.assetList.Add(element);
        }

        PlayerSessionData.recipeList.Clear();
        foreach (JSONNode recipe in sessionArgs.Recipes)
        {
            // Recipe ids are stored as given and padded later in SetInfoToPlayerDataManager.
            PlayerSessionData.recipeList.Add(recipe["product_id"]);
        }

        // Paints and checkpoints go through the SessionData helpers so their dictionaries are
        // filled as well.
        PlayerSessionData.SetPaintList(sessionArgs.Paints);
        PlayerSessionData.SetCheckpoints(sessionArgs.UserData.LastCheckpoint);
        PlayerSessionData.userData.schoolYear = sessionArgs.UserData.SchoolYear;
        // Runs last so PlayerDataManager receives the fully assembled session, including
        // schoolYear.
        SetInfoToPlayerDataManager();
    }

    public void Save()
    {
        if (ConnectivityManager.Instance.IsConnected())
        {
            SaveToServer();
            SaveLocally(false);
        }
        else
        {
            SaveLocally(true);
        }
    }

    public void SaveToServer()
    {
        Debug.Log("Saving to server");
        // A session with userId -1 is never uploaded.
        if (PlayerSessionData.userId == -1)
        {
            Debug.LogWarning("Can't save to server because the user has not been requested.");
            return;
        }

        // Pulls the live state before the upload, so the server receives the current values.
        PlayerSessionData.lastSaveTime = DateTime.Now;
        GetInfoFromPlayerDataManager();
        ServerCommsManager.Instance.RequestProducts();
        ServerCommsManager.Instance.SaveAllData(PlayerSessionData);
        // Play time and pending combinations are reset right after the upload is requested,
        // whether or not the server later confirms it.
        PlayerSessionData.sessionTimeSeconds = 0.0f;
        PlayerSessionData.pendingCombinationsList = new List<string>();
    }

    public void SaveLocally(bool pendingToServer)
    {
        Debug.Log("Saving locally. Need to send to server: " + pendingToServer);
        // Marking the user pending and writing the account list to PlayerPrefs lets a later
        // connected save find this user; HandleSaveAllSuccess removes the mark.
        if (pendingToServer)
        {
            LocalAccountManager.Instance.AddToPending(PlayerSessionData.userId);
            LocalAccountManager.Instance.SaveToPlayerPrefs();
        }

        PlayerSessionData.lastSaveTime = DateTime.Now;
        GetInfoFromPlayerDataManager();
        // Copies the dictionaries into their serialized lists, because JsonUtility would otherwise
        // skip their contents.
        PlayerSessionData.ConvertToSerializable();
        // Each user has a separate PlayerPrefs key made of a fixed prefix plus the user id, which
        // LoadLocally reads back.
        PlayerPrefs.SetString("gallanix.savestate." + PlayerSessionData.userId, JsonUtility.ToJson(PlayerSessionData));
        PlayerPrefs.Save();
    }

    public void LoadLocally(int userId)
    {
        // A stored save takes priority; without one, ids of -100 or below keep their own id in an
        // empty session and any other id becomes -1.
        if (PlayerPrefs.HasKey("gallanix.savestate." + userId))
        {
            PlayerSessionData = JsonUtility.FromJson<SessionData>(PlayerPrefs.GetString("gallanix.savestate." + userId));
        }
        else if (userId <= -100)
        {
            PlayerSessionData = new SessionData
            {
                userId = userId
            };
        }
        else
        {
            PlayerSessionData = new SessionData
            {
                userId = -1
            };
        }

        // Rebuilds the dictionaries from the loaded lists before the session is pushed into
        // PlayerDataManager.
        PlayerSessionData.RestoreFromSerializable();
        SetInfoToPlayerDataManager();
    }

    public void AddPendingCombination(int ingredient1Id, int ingredient2Id, int productId)
    {
        // For example, ingredients 3 and 8 giving product 12 are stored as "3,8,12".
        PlayerSessionData.pendingCombinationsList.Add($"{ingredient1Id},{ingredient2Id},{productId}");
    }
}
