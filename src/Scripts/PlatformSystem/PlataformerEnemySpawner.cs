/*
 * Keeps at most one pooled enemy standing at this spawner's position. It spawns the first prefab
 * whose monster the player has not captured. A map sprite shows that monster's icon. SpawnEnemy
 * and DespawnEnemy keep enemySpawned, battleStarted and the collider in step. StartBattle forwards
 * to the spawned PlaformingCharacter, which refers back to this spawner through refSpawner. The
 * chunk handler respawns or despawns depending on whether its chunk is the active one. The
 * battle-ended handler clears only a spawner whose own battle started.
 */
using TelneRen.Pooling;
using TelneRen.Utils;
using UnityEngine;

namespace Gallanix.PlatformSystem {
	public class PlataformerEnemySpawner : MonoBehaviour {
		[SerializeField]
        private SpriteRenderer _mapSprite;

        public PooledObject[] enemyPrefabs;
		public bool enemySpawned;
		public Transform gallanixTeleport;

		PooledObject spawnedEnemy;
		UniqueRandomSequence random;

		bool battleStarted;

		int chunkId;

		#region Database
		LevelChunksManager _levelChunksManagerObj = null;
		GameManager _gameManagerObj = null;
		private LevelChunksManager LevelChunkManagerObj {
			get {
				if (_levelChunksManagerObj == null) {
					GameObject levelChunkManager = GameObject.FindWithTag("LevelManager");
					if (levelChunkManager != null) {
						_levelChunksManagerObj = levelChunkManager.GetComponent<LevelChunksManager>();
					}
				}
				return _levelChunksManagerObj;
			}
		}

		private GameManager GameManagerObj {
			get {
				if (_gameManagerObj == null) {
					GameObject gameManager = GameObject.FindWithTag("GameManager");
					if (gameManager != null) {
						_gameManagerObj = gameManager.GetComponent<GameManager>();
					}
				}
				return _gameManagerObj;
			}
		}

		#endregion

		#region Lifecycle

		/// <summary>
		/// Needs a LevelChunk parent, because GetComponentInParent returns null without one and the
		/// access throws. Pools exist for every prefab before the first spawn. Despawning first
		/// clears the flags and disables the collider, so a spawner with no eligible enemy stays
		/// without a collider.
		/// </summary>
		private void Awake() {
			chunkId = GetComponentInParent<LevelChunk>().levelChunkId;
			for (int i = 0; i < enemyPrefabs.Length; i++) {
				MonoSingleton<PoolManager>.Instance.CreatePoolForPrefab(enemyPrefabs[i]);
			}
			if (random == null) {
				random = new UniqueRandomSequence(enemyPrefabs.Length);
				random.RemoveElement(0);
			}
			DespawnEnemy();
			SpawnEnemy();
		}

		private void OnEnable() {
			if (LevelChunkManagerObj != null) {
			}
			if (GameManagerObj != null) {
				GameManagerObj.OnBackToPlataforming += SetMapIcon;
			}
		}

		private void OnDisable() {
			if (LevelChunkManagerObj != null) {
			}
			if (GameManagerObj != null) {
				GameManagerObj.OnBackToPlataforming -= SetMapIcon;
			}
		}

		private void OnDestroy() {
			if (enemySpawned) {
				DespawnEnemy();
			}
		}

		#endregion

		private void SetMapIcon() {
			// Reads the spawned enemy if there is one, otherwise the first prefab, so enemyPrefabs
			// must hold at least one prefab with a PlaformingCharacter. The icon is tinted white
			// while no enemy is spawned and black while one is.
			Gallanix.BattleSystem.MonsterData currentMonster = (spawnedEnemy != null ? spawnedEnemy : enemyPrefabs[0]).GetComponent<PlaformingCharacter>().monsterData;
			if (currentMonster == null) return;
			_mapSprite.sprite = currentMonster.bestiaryIcon;  
			if(!enemySpawned) {
				_mapSprite.color = Color.white;
            	return;
			}
			_mapSprite.color = Color.black;
		} 

		public void StartBattle() {
			// Does nothing without a spawned enemy. Setting battleStarted is what lets
			// HandleBattleEnded despawn only this spawner's enemy.
			if (enemySpawned) {
                battleStarted = true;
				spawnedEnemy.GetComponent<PlaformingCharacter>().StartBattle();
			}
		}

		private void SpawnEnemy() {
			if (!enemySpawned) {
				//Find first that is valid and is not captured
				PooledObject enemy = null;
				// Prefab order sets the priority: the first uncaptured monster wins. If all of
				// them are captured, nothing spawns.
				foreach (PooledObject enemyPrefab in enemyPrefabs) {
					if(!MonoSingleton<PlayerDataManager>.Instance.CapturedMonsterSet.Contains(enemyPrefab.GetComponent<PlaformingCharacter>().monsterData)) {
						enemy = enemyPrefab;
						break;
					}
				}

				//If gallanix starts and its previous monster is captured with a medal in the bestiary, don't spawn it
				if(enemy != null && enemy.GetComponent<PlaformingCharacter>().monsterData.gallanixStarts && enemy.GetComponent<PlaformingCharacter>().monsterData.relatedMonsterData != null) {
					Gallanix.BattleSystem.MonsterData toSpawnData = enemy.GetComponent<PlaformingCharacter>().monsterData;
					Gallanix.BattleSystem.MonsterData previousMonster = toSpawnData.relatedMonsterData;

					// Going by the comment above, a '1' at index 4 of the previous monster's
					// bestiary entry marks a medal. An entry shorter than 5 characters leaves the
					// enemy eligible to spawn.
					if(MonoSingleton<PlayerDataManager>.Instance.CapturedMonsterSet.Contains(previousMonster)) {
						string entryData = MonoSingleton<PlayerDataManager>.Instance.CapturedMonsterBestiaryDict[previousMonster];
						//If it has a medal don't spawn it
						if(entryData.Length >= 5 && entryData[4] == '1') {
							enemy = null;
						}
					}
				}

				if(enemy != null) {
					spawnedEnemy = MonoSingleton<PoolManager>.Instance.SpawnAt(enemy, transform.position, Quaternion.identity, null, gameObject);
					spawnedEnemy.GetComponent<PlaformingCharacter>().refSpawner = this;
					enemySpawned = true;
					battleStarted = false;
					// The collider is enabled only while an enemy is out; DespawnEnemy disables it
					// again.
					GetComponent<Collider>().enabled = true;
				}
			}
			SetMapIcon();
		}

		public void DespawnEnemy() {
			// Only the flag is cleared; spawnedEnemy keeps its reference after despawning, so
			// SetMapIcon can still read that monster's data.
			if (enemySpawned && spawnedEnemy != null) {
				spawnedEnemy.Despawn();
			}
			battleStarted = false;
			enemySpawned = false;
			SetMapIcon();
			GetComponent<Collider>().enabled = false;
		}

		public void TimedDespawn(float time) {
			DespawnEnemy();
			// Queued by method name and never cancelled here, so repeated calls queue several
			// respawns. SpawnEnemy ignores the extra ones while an enemy already exists.
			Invoke("SpawnEnemy", time);
		}

		#region Events Handling Methods

		//Whenever the level chucks manager moves to a new chunk, check if this spawner should still be active
		private void HandleChunkTeleportation(object sender, LevelChunksManager.ChunkTeleportationArgs args) {
			// Only the spawner whose chunk id matches the teleport target respawns; every other
			// spawner despawns.
			if (args.ChunkId == chunkId) {
				SpawnEnemy();
			} else {
				DespawnEnemy();
			}
		}

		private void HandleBattleEnded(object sender, System.EventArgs args) {
			if (battleStarted) {
				battleStarted = false;
				DespawnEnemy();
			}
		}

		#endregion
	}
}
