/*
 * Shows and hides the battle canvas and connects battle start and end to logging, music and the
 * return to platforming. ActivateBattleScreen turns the canvas on, clears the logger, starts the
 * battle and plays battle music. TransitionToPlatforming sends the log, copies the loss result to
 * the player and switches mode. The screen is hidden at Start and after every scene load, which
 * also begins stopping the music.
 */
using Gallanix.PlatformSystem;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Gallanix.BattleSystem
{
    public class Battle : MonoBehaviour
    {
        public GameObject canvas;
        public BattleManager battleGameManager;
        public MonsterManager monsterManager;
        public EmojiManager emojiManager;

        public bool standaloneTestingEnabled;

        private GameManager _gameManagerObj;
        /// <summary>
        /// Looks up the object tagged "GameManager" once and caches its GameManager; if none is
        /// found it returns null and searches again on the next access.
        /// </summary>
        private GameManager GameManagerObj
        {
            get
            {
                if (_gameManagerObj == null)
                {
                    GameObject go = GameObject.FindWithTag("GameManager");
                    if (go != null)
                    {
                        _gameManagerObj = go.GetComponent<GameManager>();
                    }
                }
                return _gameManagerObj;
            }
        }

        void Start()
        {
            DeactivateBattleScreen();
        }

        void OnEnable()
        {
            SceneManager.sceneLoaded += HandleSceneLoaded;
        }

        void OnDisable()
        {
            SceneManager.sceneLoaded -= HandleSceneLoaded;
        }

        public void ActivateBattleScreen(MonsterData monsterData, PlataformerEnemySpawner enemySpawner)
        {
            TopBarPanel uiPanel = FindObjectOfType<TopBarPanel>();
            if (uiPanel != null)
            {
            }

            this.canvas.SetActive(true);

            // Cleared before StartBattle so entries from an earlier battle are not carried into
            // this one.
            BattleLogger.Instance.Reset();
            this.battleGameManager.StartBattle(monsterData, enemySpawner);

            MusicManager.Instance.PlayMusic(EMusic.BattleMusic);
        }

        public void DeactivateBattleScreen()
        {
            TopBarPanel uiPanel = FindObjectOfType<TopBarPanel>();
            if (uiPanel != null)
            {
            }

            this.canvas.SetActive(false);

            MusicManager.Instance.StopMusic();
        }

        public void TransitionToPlatforming()
        {
            BattleLogger.Instance.SendToServer();
            GameManagerObj.player.lost = battleGameManager.GetPlayerLost();
            GameManagerObj.SwitchToPlatforming();
        }

        private void HandleSceneLoaded(Scene scene, LoadSceneMode loadMode)
        {
            DeactivateBattleScreen();
        }
    }
}
