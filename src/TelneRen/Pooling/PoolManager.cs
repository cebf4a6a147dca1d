/*
 * Keeps one PrefabPool per prefab and forwards spawn and despawn calls to it. Spawn and SpawnAt
 * get their pool through CreatePoolForPrefab. That method builds the pool on first use, parents it
 * under this manager and preallocates prefab.instanceCount copies through Init.
 */
using System.Collections.Generic;
using TelneRen.Utils;
using UnityEngine;

namespace TelneRen.Pooling
{
    // One PrefabPool per prefab, made on first use, as children of this object.
    public class PoolManager : MonoSingleton<PoolManager>
    {
        private readonly Dictionary<PooledObject, PrefabPool> pools = new Dictionary<PooledObject, PrefabPool>();

        public PrefabPool CreatePoolForPrefab(PooledObject prefab)
        {
            PrefabPool pool;
            // A pool destroyed with its GameObject compares equal to null under Unity's operator,
            // so it is rebuilt rather than returned.
            if (pools.TryGetValue(prefab, out pool) && pool != null)
            {
                return pool;
            }
            pool = new GameObject("Pool " + prefab.name).AddComponent<PrefabPool>();
            pool.transform.SetParent(transform, false);
            pool.Init(prefab);
            pools[prefab] = pool;
            return pool;
        }

        public PooledObject Spawn(PooledObject prefab, GameObject spawner = null)
        {
            // A null prefab yields null instead of creating a pool.
            return prefab == null ? null : CreatePoolForPrefab(prefab).Spawn(spawner);
        }

        public PooledObject SpawnAt(PooledObject prefab, Vector3 position, Quaternion rotation, Transform parent = null, GameObject movedDefaultPoolParent = null)
        {
            return prefab == null ? null : CreatePoolForPrefab(prefab).SpawnAt(position, rotation, parent, movedDefaultPoolParent);
        }

        public void DespawnAll()
        {
            foreach (PrefabPool pool in pools.Values)
            {
                if (pool != null)
                {
                    pool.DespawnAll();
                }
            }
        }

        /// <summary>
        /// Each copy goes back to its own pool through PooledObject.Despawn. Null entries are
        /// skipped, and the list itself is not changed.
        /// </summary>
        public void DespawnList(List<PooledObject> list)
        {
            foreach (PooledObject copy in list)
            {
                if (copy != null)
                {
                    copy.Despawn();
                }
            }
        }
    }
}
