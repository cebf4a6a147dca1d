/*
 * Keeps one saved checkpoint per scene in SaveStateManager's session data and restores it when the
 * scene starts. A CheckPoint trigger calls SaveCheckPoint, which stores the scene name, the chunk
 * LevelChunksManager reports as current and the checkpoint id. Start calls LoadLastCheckPoint,
 * which activates that chunk, finds the CheckPoint with the same id in checkpoints and places the
 * player there through Player.WakeUp. The LevelChunksManager is found lazily on the
 * LevelManager-tagged object, and its chunk teleportation event keeps currentChunk updated.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using TelneRen.Utils;

namespace Gallanix.PlatformSystem
{
    public class CheckPointsManager : MonoBehaviour
    {
        /// <summary>
        /// Searched by id on load, so these ids must match the ids the scene's CheckPoint triggers
        /// save.
        /// </summary>
        public CheckPoint[] checkpoints;
        /// <summary>
        /// Updated by chunk teleport events and on save; LoadLastCheckPoint reads the saved chunk
        /// index, not this field.
        /// </summary>
        public int currentChunk;

        private LevelChunksManager _levelChunksManagerObj;
        private LevelChunksManager LevelChunkManagerObj
        {
            get
            {
                // Found once and cached; while no LevelManager-tagged object exists it stays null
                // and the search repeats on the next access.
                if (_levelChunksManagerObj == null)
                {
                    var levelManagerObj = GameObject.FindWithTag("LevelManager");
                    if (levelManagerObj != null)
                    {
                        _levelChunksManagerObj = levelManagerObj.GetComponent<LevelChunksManager>();
                    }
                }
                return _levelChunksManagerObj;
            }
        }

        void Start()
        {
            LoadLastCheckPoint();
        }

		private void OnEnable()
		{
            // If no LevelChunksManager is found at enable time there is no subscription, and
            // currentChunk then changes only on save.
            if (LevelChunkManagerObj != null)
            {
                LevelChunkManagerObj.OnChunkTeleportationEnter += HandleChunkEnter;
            }
		}

		private void OnDisable()
		{
			if (LevelChunkManagerObj != null)
			{
                LevelChunkManagerObj.OnChunkTeleportationEnter -= HandleChunkEnter;
			}
        }

        public void SaveCheckPoint(int id)
        {
            Debug.Log("Saving Checkpoint " + id);

            currentChunk = LevelChunkManagerObj.CurrentChunk;

            // The key is the active scene name, so each scene keeps just its latest checkpoint and
            // a new save replaces the old entry.
            if (MonoSingleton<SaveStateManager>.Instance.PlayerSessionData.checkPointDict.ContainsKey(SceneManager.GetActiveScene().name))
            {
                MonoSingleton<SaveStateManager>.Instance.PlayerSessionData.checkPointDict[SceneManager.GetActiveScene().name] = new SaveStateManager.CheckpointInfo(SceneManager.GetActiveScene().name, LevelChunkManagerObj.CurrentChunk, id);
            }
            else
            {
                MonoSingleton<SaveStateManager>.Instance.PlayerSessionData.checkPointDict.Add(SceneManager.GetActiveScene().name, new SaveStateManager.CheckpointInfo(SceneManager.GetActiveScene().name, LevelChunkManagerObj.CurrentChunk, id));
            }
        }

        public void LoadLastCheckPoint()
        {
            // Scenes whose name lacks "Level", such as MainMenu, leave the player where the scene
            // placed it.
            if (!SceneManager.GetActiveScene().name.Contains("Level"))
            {
                return;
            }

            if (MonoSingleton<SaveStateManager>.Instance.PlayerSessionData.checkPointDict.ContainsKey(SceneManager.GetActiveScene().name))
            {

                var levelCheckpointInfo = MonoSingleton<SaveStateManager>.Instance.PlayerSessionData.checkPointDict[SceneManager.GetActiveScene().name];

                Debug.Log("Activate Chunk, Load Last Checkpoint");

                // Activates the saved chunk first, then looks up the checkpoint by id among
                // checkpoints.
                LevelChunkManagerObj.ActivateChunk(levelCheckpointInfo.chunkIndex);

                int checkpointId = levelCheckpointInfo.checkPointId;

                // There is no break: if several checkpoints share the id, each match moves the
                // player and the last one wins; if none matches, only the chunk is activated.
                for (int c = 0; c < checkpoints.Length; c++)
                {
                    if (checkpointId == checkpoints[c].id)
                    {

                        MovePlayerToCheckpoint(checkpoints[c]);
                    }
                }
            }
            else
            {
                // With nothing saved for this scene, the player starts at chunk 0.
                LevelChunkManagerObj.MovePlayerToChunk(0);
            }
        }

        void MovePlayerToCheckpoint(CheckPoint checkPoint)
        {
            Debug.Log("Loading Checkpoint " + checkPoint.id);

            GameObject player = GameObject.FindGameObjectWithTag("Player");

            if (player != null)
            {
                // After the position is set, WakeUp drops the player onto the ground below and
                // plays the sleep and wake-up sequence.
                player.GetComponent<Player>().CachedTransform.position = checkPoint.transform.position;
                player.GetComponent<Player>().WakeUp();
            }
        }

        private void HandleChunkEnter(object sender, LevelChunksManager.ChunkTeleportationArgs args)
        {
            currentChunk = args.ChunkId;
        }
    }
}
