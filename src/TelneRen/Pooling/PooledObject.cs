/*
 * Records the pool, spawner and spawn time of a copy and exposes the events PrefabPool raises on
 * instantiate, spawn and despawn. Despawn returns the copy to its pool, or only deactivates it
 * when it has no pool. The delayed form waits in a coroutine first.
 */
using System;
using System.Collections;
using UnityEngine;

namespace TelneRen.Pooling
{
    // A copy handed out by a PrefabPool; on a prefab, `instanceCount` is how many copies its pool starts with.
    public class PooledObject : MonoBehaviour
    {
        public int instanceCount;
        public float spawnTime;
        public PrefabPool prefabPool;
        public GameObject spawner;

        public event Action OnInstantiate;
        public event Action OnSpawn;
        public event Action OnDespawn;

        public void Despawn()
        {
            if (prefabPool != null)
            {
                prefabPool.Despawn(this);
            }
            else
            {
                gameObject.SetActive(false);
            }
        }

        public void Despawn(float delay)
        {
            // A coroutine cannot start on an inactive object. An inactive copy, or a zero or
            // negative delay, therefore despawns at once.
            if (delay > 0f && gameObject.activeInHierarchy)
            {
                StartCoroutine(DespawnAfter(delay));
            }
            else
            {
                Despawn();
            }
        }

        private IEnumerator DespawnAfter(float delay)
        {
            // Scaled time, so a zero timeScale holds the despawn back.
            yield return new WaitForSeconds(delay);
            Despawn();
        }

        internal void RaiseInstantiate()
        {
            if (OnInstantiate != null)
            {
                OnInstantiate();
            }
        }

        internal void RaiseSpawn()
        {
            if (OnSpawn != null)
            {
                OnSpawn();
            }
        }

        internal void RaiseDespawn()
        {
            if (OnDespawn != null)
            {
                OnDespawn();
            }
        }
    }
}
