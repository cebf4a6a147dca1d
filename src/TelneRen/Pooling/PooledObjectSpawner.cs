using UnityEngine;

namespace TelneRen.Pooling
{
    // Spawns its prefab from the shared PoolManager at this object's place.
    public class PooledObjectSpawner : MonoBehaviour
    {
        public PooledObject objectToSpawn;

        public PooledObject Spawn()
        {
            return PoolManager.Instance.SpawnAt(objectToSpawn, transform.position, transform.rotation, null, gameObject);
        }
    }
}
