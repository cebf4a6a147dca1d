/*
 * Gives each derived manager type T one shared instance, reached lazily through Instance. An
 * object registers either in its own Awake or when Instance first needs one. Register is the only
 * caller of Init, so a derived class's setup runs once per registered instance. Later duplicates
 * remove their own component in Awake, and OnDestroy clears the slot. After the registered
 * instance sees application quit, Instance creates nothing and returns null.
 */
using UnityEngine;

namespace TelneRen.Utils
{
    // Manager base: Instance is the registered object, else one found in the scene, else a new one.
    // Init runs once, when the object registers. Nothing is kept across scenes unless Init asks for it.
    public abstract class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
    {
        private static T instance;
        /// <summary>
        /// Set once the registered instance receives OnApplicationQuit, so the getter does not
        /// create a new object while the application shuts down.
        /// </summary>
        private static bool quitting;

        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    if (quitting)
                    {
                        return null;
                    }
                    T found = FindObjectOfType<T>();
                    if (found == null)
                    {
                        // The new component's Awake runs during AddComponent and registers it
                        // first, so the Register call below finds the slot taken and does nothing.
                        found = new GameObject(typeof(T).Name).AddComponent<T>();
                    }
                    Register(found);
                }
                return instance;
            }
        }

        private static void Register(T candidate)
        {
            // This guard keeps Init from running twice when both Awake and the Instance getter
            // register the same object.
            if (instance == null)
            {
                instance = candidate;
                candidate.Init();
            }
        }

        public virtual void Init()
        {
        }

        public virtual void OnApplicationQuitCleanup()
        {
        }

        private void Awake()
        {
            if (instance == null)
            {
                Register((T)this);
            }
            else if (instance != this)
            {
                // Only the duplicate component is destroyed; its game object and any other
                // components on it stay.
                Destroy(this);
            }
        }

        private void OnApplicationQuit()
        {
            if (instance == this)
            {
                quitting = true;
                OnApplicationQuitCleanup();
            }
        }

        private void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
        }
    }
}
