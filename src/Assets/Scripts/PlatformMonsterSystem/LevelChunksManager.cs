/*
 * Keeps only the level chunks within ChunkDistThreshold of the player active, rechecking every 5
 * seconds, and teleports the player between chunks. Start builds a UniqueRandomSequence sized to
 * the chunk count, schedules one early check and starts the polling loop. MovePlayerToChunk moves
 * the player, then after short delays reruns the distance check and raises
 * OnChunkTeleportationEnter with the chunk id. ActivateAllChunks stops every coroutine, polling
 * included, until StartActivationOfChunksBasedOnDistance restarts it.
 */
using TelneRen.Bridges;
using TelneRen.Extensions;
using TelneRen.SimpleUI;
using TelneRen.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Gallanix.PlatformSystem
{
    public class LevelChunksManager : MonoBehaviour
    {
        public List<LevelChunk> levelChunks;
        public List<PlataformerEnemySpawner> enemySpawners;
        public Transform player;
        public TelneRen.Utils.UniqueRandomSequence randomSequence;
        public float ChunkDistThreshold;
        private int currentChunk;
        public int CurrentChunk { get => currentChunk; private set => currentChunk = value; }

        public EventHandler<ChunkTeleportationArgs> OnChunkTeleportationEnter;
        public EventHandler<ChunkTeleportationArgs> OnChunkTeleportationExit;

        private void Start()
        {
            randomSequence = new TelneRen.Utils.UniqueRandomSequence(levelChunks.Count);
            // Runs one check four first-frame durations after Start, well before the polling
            // loop's first 5-second wait ends.
            Invoke("ActivateChunksBasedOnDistance", Time.deltaTime * 4);
            StartCoroutine(ActivateLevelChunksBasedOnDistance());
        }

        private IEnumerator ActivateLevelChunksBasedOnDistance()
        {
            yield return new WaitForSeconds(5);
            while (true)
            {
                ActivateChunksBasedOnDistance();
                yield return new WaitForSeconds(5f);
            }
        }

        public void ActivateChunksBasedOnDistance()
        {
            Transform playerTransfrom = player;
            for (int i = 0; i < levelChunks.Count; i++)
            {
                // Distance is measured to each chunk's transform origin with a strict less-than,
                // so a chunk exactly at the threshold is disabled.
                levelChunks[i].gameObject.SetActive(Vector3.Distance(levelChunks[i].transform.position, playerTransfrom.position) < ChunkDistThreshold);
            }
        }

        public void ActivateAllChunks()
        {
            // This also cancels any pending delayed activation or teleport message, so an
            // in-progress teleport raises no event.
            StopAllCoroutines();

            for (int i = 0; i < levelChunks.Count; i++)
            {
                levelChunks[i].gameObject.SetActive(true);
            }
        }

        public void StartActivationOfChunksBasedOnDistance()
        {
            // Restarts the 5-second loop and also applies one check immediately rather than
            // waiting for the loop's first delay.
            StartCoroutine(ActivateLevelChunksBasedOnDistance());
            ActivateChunksBasedOnDistance();
        }

        public void MovePlayerToChunk(int chunkId)
        {
            // Takes chunkId out of randomSequence before moving the player to that chunk's
            // entrance.
            randomSequence.RemoveElement(chunkId);
            player.position = levelChunks[chunkId].entrance.transform.position;

            // The event follows about 0.2 seconds after the move: 0.1 here, then another 0.1
            // inside ActivateChunk.
            StartCoroutine(DelayedChunkActivation(0.1f, chunkId));
        }

        public void MovePlayerToChunk(Transform chunk)
        {
            player.position = chunk.position;

            // Passes id 0, so the Enter event reports chunk 0 whichever transform was given.
            StartCoroutine(DelayedChunkActivation(0f, 0));
        }

        private IEnumerator DelayedChunkActivation(float delay, int activeChunkId)
        {
            yield return new WaitForSeconds(delay);
            ActivateChunk(activeChunkId);
        }

        private IEnumerator DelayedChunkMessage(float delay, int activeChunkId)
        {
            yield return new WaitForSeconds(delay);
            OnChunkTeleportationEnter.SafeInvoke(this, new ChunkTeleportationArgs(activeChunkId));
        }

        /// <summary>
        /// activeChunkId does not affect which chunks are active; it only goes into the event
        /// arguments.
        /// </summary>
        public void ActivateChunk(int activeChunkId)
        {
            for (int i = 0; i < levelChunks.Count; i++)
            {
                levelChunks[i].gameObject.SetActive(Vector3.Distance(levelChunks[i].transform.position, player.position) < ChunkDistThreshold);
            }

            StartCoroutine(DelayedChunkMessage(0.1f, activeChunkId));
        }

        public class ChunkTeleportationArgs : System.EventArgs
        {
            public readonly int ChunkId;

            public ChunkTeleportationArgs(int chunkId)
            {
                ChunkId = chunkId;
            }
        }
    }
}
