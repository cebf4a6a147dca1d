/*
 * Records each action taken during a battle and hands the record to the server or to a CSV file.
 * StartBattle clears the queue and zeroes the timer and energy values. Update adds frame time
 * while the battle runs, Log appends one entry per action, and EndBattle stops the timer and
 * stores the result. SendToServer works on a copy and leaves the queue intact, but ExportToCVS
 * dequeues every entry, so exporting first leaves nothing to send. Save results come back through
 * ServerCommsManager events and are only written to the debug log.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Gallanix.ServerComms;
using TelneRen.IO;
using TelneRen.SimpleJSON;
using TelneRen.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Gallanix.BattleSystem
{
    public class BattleLogger : MonoSingleton<BattleLogger>
    {
        /// <summary>
        /// Entries stay in the order Log was called, and both the server payload and the CSV rows
        /// keep that order.
        /// </summary>
        private Queue<BattleLog> battleLog;

        private MonsterData monsterData;

        private bool battleRunning;
        private float battleTimer;
        private bool battleWon; 

        /// <summary>
        /// Energy of each side as of its most recent logged action; StartBattle zeroes these, and
        /// they are sent as the health values.
        /// </summary>
        private int playerCurrentEnergy;
        private int enemyCurrentEnergy;

        public override void Init()
        {
            base.Init();

            // The queue must exist before Reset runs, because Reset clears it.
            this.battleLog = new Queue<BattleLog>();
            Reset();
        }

        void OnEnable()
        {
            ServerCommsManager.Instance.OnSaveBattleFailed += HandleBattleFailed;
            ServerCommsManager.Instance.OnSaveBattleSuccess += HandleBattleSuccess;
        }

        void HandleBattleFailed(object sender, ResponseErrorArgs args)
        {
            Debug.Log(args.ErrorMessage);
        }

        void HandleBattleSuccess(object sender, EventArgs args)
        {
            Debug.Log("Battle data saved");
        }

        // Update is called once per frame
        void Update()
        {
            if (this.battleRunning)
            {
                this.battleTimer += Time.deltaTime;
            }
        }

        public void StartBattle (MonsterData monsterData)
        {
            this.monsterData = monsterData;

            this.battleRunning = true;
            this.battleWon = false;
            this.playerCurrentEnergy = 0;
            this.enemyCurrentEnergy = 0;

            this.battleTimer = 0.0f;

            this.battleLog.Clear();
        }

        public void EndBattle (bool battleWon)
        {
            this.battleRunning = false;
            this.battleWon = battleWon;
        }

        public void Log(Character character, ProductData productData, int finalProductValue = -1, string specialEffectName = "None")
        {
            // 1 marks an action by anything that is not an Enemy, and 2 an action by an Enemy.
            int LogType = 1;

            if (character is Enemy)
            {
                LogType = 2;
                this.enemyCurrentEnergy = (int)character.GetCurrentEnergy();
            }
            else
            {
                this.playerCurrentEnergy = (int)character.GetCurrentEnergy();
            }

            // A negative finalProductValue, including the default -1, logs the product's own
            // GetValue. productData is only read in that case, so a null product is accepted when
            // a value is passed.
            BattleLog log = new BattleLog{
                logType = LogType, 
                characterName = character.name, 
                characterStatus = character.currentStatus.ToString(), 
                product = productData,
                specialEffect = specialEffectName,
                finalValue = finalProductValue < 0 ? productData.GetValue() : finalProductValue,
                characterEnergy = (int)character.GetCurrentEnergy(),
                characterEnergyProgress = character.GetEnergyProgress()
            };
            battleLog.Enqueue(log);
        }

        public void Reset()
        {
            // Only the queue is emptied; the timer, energy and result are left for StartBattle to
            // reset.
            battleLog.Clear();
        }

        /// <summary>
        /// Envia el battle log al server.
        /// </summary>
        public void SendToServer()
        {
            // A userId below 0 means session data has not been loaded, so nothing is sent.
            if (SaveStateManager.Instance.PlayerSessionData.userId > -1)
            {
                // Copied so that dequeuing below leaves the logged entries in place.
                Queue<BattleLog> copyLog = new Queue<BattleLog>(this.battleLog);

                JSONArray productsArray = new JSONArray();

                while (copyLog.Count > 0)
                {
                    BattleLog log = copyLog.Dequeue();
                    // Entries without a product are left out of the payload.
                    if (log.product == null)
                    {
                        continue;
                    }

                    JSONObject entry = new JSONObject();
                    entry["type"] = log.logType;

                    // Only the text after the last underscore is sent, so an ID "a_b_12" gives
                    // "12"; an ID without an underscore is sent whole.
                    string[] productName = log.product.ID.Split ('_');
                    entry["product_id"] = productName[productName.Length-1];

                    entry["danio"] = log.finalValue;

                    productsArray.Add(entry);
                }


                // The world number is the part of the active scene name after the first hyphen, so
                // "World-3" gives 3. A name without a hyphen, or with a non-numeric part there,
                // makes this throw.
                int worldDictionaryID = int.Parse (SceneManager.GetActiveScene().name.Split ('-') [1]);

                // A parsed 0 is sent as 4.
                if (worldDictionaryID == 0)
                {
                    worldDictionaryID = 4;
                }

                // The NPC id is the integer after the first underscore of the monster ID, so
                // "M_07" is sent as "7".
                ServerCommsManager.Instance.SaveBattle(
                    SaveStateManager.Instance.PlayerSessionData.userId.ToString(), //helper_id
                    worldDictionaryID.ToString(),
                    (int.Parse(this.monsterData.ID.Split('_')[1])).ToString(), //NPC_id
                    productsArray.ToString(),
                    battleTimer, //length
                    this.playerCurrentEnergy, //helper_health
                    this.enemyCurrentEnergy, //NPP_health
                    this.battleWon //win
                );

            }
            else
            {
                Debug.LogWarning("Can't send battle data to server because session data has not been retreived.");
            }
        }

        public void ExportToCVS()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("LogType,Character,Status,EmojiPlayed,EmojiValue,SpecialConditions,EmojiFinalValue,CurrentPower,WinProgress");
            sb.Append(Environment.NewLine);

            // Dequeuing empties the log as the rows are written.
            while (battleLog.Count > 0)
            {
                BattleLog log = battleLog.Dequeue();

                // Entries without a product show "None" for the emoji name and "--" for its value.
                string newLine = string.Format(
                    "{0},{1},{2},{3},{4},{5},{6},{7},{8}",
                    log.logType,
                    log.characterName,
                    log.characterStatus,
                    log.product == null ? "None" : log.product.GetName(),
                    log.product == null ? "--" : log.product.GetValue().ToString(),
                    log.specialEffect,
                    log.finalValue,
                    log.characterEnergy,
                    log.characterEnergyProgress);

                sb.Append(newLine);
                sb.Append(Environment.NewLine);
            }

            CreateFile(sb.ToString());

        }

        private void CreateFile(string data)
        {
            string directory = "BattleLogs" + System.IO.Path.DirectorySeparatorChar;
            // The timestamp has one-second resolution, so exports within the same second share a
            // file name.
            string fileName = "BattleLog_" + System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".csv";

            // In the editor the folder sits under "-RepoIgnored" in the data folder, and builds
            // use the persistent data folder.
            if (Application.isEditor)
            {
                directory = "-RepoIgnored" + System.IO.Path.DirectorySeparatorChar + directory;
            }

            UnityPath path = Application.isEditor ? UnityPath.DataFolder : UnityPath.PersistentDataFolder;

            //Check Folder for Log and create if needed
            if (!FileUtils.FolderExistsWithinPath(path, directory))
                FileUtils.CreateFolderWithinPath(path, directory);

            string filePath = directory + fileName;
            //Check for file and create if needed
            if (!FileUtils.FileExistsWithinPath(path, filePath))
                FileUtils.CreateFileWithinPath(path, filePath);

            //Write data to file
            FileUtils.WriteFileWithinPath(path, filePath, data);
        }

        /// <summary>
        /// One logged action: who acted, their status, the product and effect, the value applied,
        /// and the actor's energy at the time of logging.
        /// </summary>
        private struct BattleLog
        {
            public int logType;
            public string characterName;
            public string characterStatus;
            public ProductData product;
            public string specialEffect;
            public int finalValue;

            public int characterEnergy;
            public float characterEnergyProgress;
        }
    }
}
