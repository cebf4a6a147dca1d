/*
 * Adds a lazily cached lookup of the PooledObject component on the same GameObject.
 */
using TelneRen.Utils;

namespace TelneRen.Pooling
{
    public class OptimizedPooledObject : OptimizedGameObject
    {
        private PooledObject cachedPooledObject;

        public PooledObject CachedPooledObject
        {
            get { return cachedPooledObject != null ? cachedPooledObject : (cachedPooledObject = GetComponent<PooledObject>()); }
        }
    }
}
