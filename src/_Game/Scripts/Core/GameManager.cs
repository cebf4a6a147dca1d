/*
 * Switches the game between platforming and battle. SwitchToBattle and SwitchToPlatforming flip
 * currentlyInBattle, raise the matching event and start a coroutine; the flag makes a repeated
 * call in the same state do nothing. Each coroutine picks a camera transition by ID, waits for it
 * to cover the screen, turns the battle screen on or off, then waits for the reveal. The return
 * path also restores a checkpoint after a loss, despawns the enemy that started the battle,
 * re-enables mobile controls, schedules OnBackToPlataforming five seconds later and saves the
 * game.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;
using TelneRen.Extensions;
using TelneRen.Gameplay;
using TelneRen.Utils;
using DG.Tweening;
using Gallanix.BattleSystem;
using Gallanix.PlatformSystem;
using Gallanix.LabSystem;

namespace Gallanix
{
    public class GameManager : MonoBehaviour
    {
        private GameCamera GameCamera
        {
            get
            {
                if (_gameCamera == null)
                {
                    // Camera.main is resolved on first use, so the main camera must carry a
                    // GameCamera component by that point.
                    _gameCamera = Camera.main.gameObject.GetComponent<GameCamera>();
                }
                return _gameCamera;
            }
        }

        private GameCamera _gameCamera;

        public EventHandler OnBattleStarted;
        public EventHandler OnBattleEnded;

        public Battle battle;
        public PlatformSystem.Player player;

        public Action OnBackToPlataforming;

        private PlataformerEnemySpawner enemySpawner;
        private bool currentlyInBattle = false;

        private void Start()
        {
            // Overwrites any value set in the inspector with the first Battle found in the scene.
            battle = FindObjectOfType<Battle>();
        }


        public void SwitchToBattle(MonsterData monsterData, PlataformerEnemySpawner platformEnemySpawner)
        {
            Debug.Log("Switch to battle");
            if (!currentlyInBattle)
            {
                // The flag is set before the coroutine starts, so a second call made during the
                // transition is ignored.
                currentlyInBattle = true;
                // Stored so that SwitchToPlatformingCoroutine can later despawn the enemy from
                // this spawner.
                enemySpawner = platformEnemySpawner;

                OnBattleStarted.SafeInvoke(this, EventArgs.Empty);
                StartCoroutine(SwitchToBattleCoroutine(monsterData, enemySpawner));    
            }
        }

        public void SwitchToPlatforming()
        {
            if (currentlyInBattle)
            {
                currentlyInBattle = false;
                OnBattleEnded.SafeInvoke(this, EventArgs.Empty);
                StartCoroutine(SwitchToPlatformingCoroutine());
            }
        }

        public bool IsCurrentlyInBattle()
        {
            return currentlyInBattle;
        }

        private IEnumerator SwitchToBattleCoroutine(MonsterData monsterData, PlataformerEnemySpawner enemySpawner)
        {
            GameCamera.SetTransitionById("BATTLE");

            // Controls are disabled before the screen is covered, and are re-enabled only at the
            // end of the return coroutine.
            MonoSingleton<UIManager>.Instance.DisableMobileControls();

            yield return GameCamera.TransitionOutCoroutine();

            // The battle screen is activated only after the out transition has finished, so the
            // swap happens behind the covered screen.
            battle.ActivateBattleScreen(monsterData, enemySpawner);
            yield return GameCamera.TransitionInCoroutine();
        }

        private IEnumerator SwitchToPlatformingCoroutine()
        {
            // After a lost battle, the last checkpoint is restored and the flag is cleared before
            // the camera switches back; this needs an object tagged LevelManager that has a
            // CheckPointsManager component.
            if (player.lost)
            {
                Debug.Log("Checkpoints Load Last SwitchToPlatforming");
                GameObject.FindWithTag("LevelManager").GetComponent<CheckPointsManager>().LoadLastCheckPoint();
                player.lost = false;
            }
            if(enemySpawner != null)
            {
                enemySpawner.DespawnEnemy();
            }

            GameCamera.SetTransitionById("PLATFORMING");

            yield return GameCamera.TransitionOutCoroutine();

            battle.DeactivateBattleScreen();
            yield return GameCamera.TransitionInCoroutine();

            MonoSingleton<UIManager>.Instance.EnableMobileControls();

            // Invoke is called by method name, and its five-second delay follows scaled game time.
            Invoke("BackToPlataforming", 5f);

            // When connected, saves to the server and then locally with false; when offline, saves
            // locally with true.
            if (MonoSingleton<ConnectivityManager>.Instance.IsConnected())
            {
                MonoSingleton<SaveStateManager>.Instance.SaveToServer();
                MonoSingleton<SaveStateManager>.Instance.SaveLocally(false);
            }
            else
            {
                MonoSingleton<SaveStateManager>.Instance.SaveLocally(true);
            }
        }

        public void BackToPlataforming()
        {
            OnBackToPlataforming.SafeInvoke();
        }

    }
}
