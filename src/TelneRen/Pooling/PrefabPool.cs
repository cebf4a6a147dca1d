/*
 * Keeps every copy of one prefab in either a spawned or a despawned list and moves copies between
 * them. Init destroys earlier copies and preallocates prefab.instanceCount inactive ones. Take
 * pops the last despawned copy, allocating one when the list is empty, and Activate enables it and
 * raises OnSpawn. Despawn reverses this and reparents the copy under the pool. Prune drops copies
 * destroyed elsewhere before counting or taking.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TelneRen.Pooling
{
    // Copies of one prefab, kept inactive under this object until spawned; grows when it runs out.
    public class PrefabPool : MonoBehaviour
    {
        private PooledObject prefab;
        private readonly List<PooledObject> spawned = new List<PooledObject>();
        private readonly List<PooledObject> despawned = new List<PooledObject>();

        public int SpawnedCount
        {
            get { Prune(); return spawned.Count; }
        }

        public int DespawnedCount
        {
            get { Prune(); return despawned.Count; }
        }

        public int AllocatedInstanceCount
        {
            get { return SpawnedCount + DespawnedCount; }
        }

        public void Init(PooledObject prefab)
        {
            // Destroys copies from an earlier Init, so reinitialising does not leave them behind.
            Clear();
            this.prefab = prefab;
            AllocateInstances(prefab.instanceCount);
        }

        public void AllocateInstances(int count)
        {
            for (int i = 0; i < count; i++)
            {
                PooledObject copy = Instantiate(prefab, transform);
                copy.prefabPool = this;
                copy.RaiseInstantiate();
                // OnInstantiate fires before deactivation, while the copy is still as active as
                // the prefab.
                copy.gameObject.SetActive(false);
                despawned.Add(copy);
            }
        }

        public PooledObject Spawn(GameObject spawner)
        {
            return Activate(Take(spawner));
        }

        public PooledObject SpawnAt(Vector3 position, Quaternion rotation, Transform parent, GameObject spawner)
        {
            PooledObject copy = Take(spawner);
            Transform copyTransform = copy.transform;
            // Position and rotation are set after parenting, so they are world values whatever the
            // parent is.
            copyTransform.SetParent(parent != null ? parent : transform, false);
            copyTransform.position = position;
            copyTransform.rotation = rotation;
            return Activate(copy);
        }

        public void Despawn(PooledObject copy)
        {
            // Null copies, copies already despawned and copies from another pool are ignored, so a
            // second Despawn does nothing.
            if (copy == null || !spawned.Remove(copy))
            {
                return;
            }
            copy.RaiseDespawn();
            copy.gameObject.SetActive(false);
            // Copies spawned under another parent come back under the pool.
            copy.transform.SetParent(transform, false);
            despawned.Add(copy);
        }

        public void DespawnAll()
        {
            Prune();
            // Iterates a snapshot because Despawn removes entries from spawned.
            foreach (PooledObject copy in spawned.ToArray())
            {
                Despawn(copy);
            }
        }

        public void Clear()
        {
            foreach (PooledObject copy in spawned)
            {
                DestroyCopy(copy);
            }
            foreach (PooledObject copy in despawned)
            {
                DestroyCopy(copy);
            }
            spawned.Clear();
            despawned.Clear();
        }

        private static void DestroyCopy(PooledObject copy)
        {
            if (copy != null)
            {
                Object.Destroy(copy.gameObject);
            }
        }

        private PooledObject Take(GameObject spawner)
        {
            Prune();
            if (despawned.Count == 0)
            {
                AllocateInstances(1);
            }
            // Taking from the end avoids shifting the list, so the most recently despawned copy is
            // reused first.
            PooledObject copy = despawned[despawned.Count - 1];
            despawned.RemoveAt(despawned.Count - 1);
            spawned.Add(copy);
            copy.prefabPool = this;
            copy.spawner = spawner;
            copy.spawnTime = Time.time;
            return copy;
        }

        private PooledObject Activate(PooledObject copy)
        {
            copy.gameObject.SetActive(true);
            copy.RaiseSpawn();
            return copy;
        }

        private void Prune()
        {
            spawned.RemoveAll(copy => copy == null);
            despawned.RemoveAll(copy => copy == null);
        }
    }
}
