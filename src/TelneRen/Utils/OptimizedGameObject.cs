/*
 * Each Cached property returns its component from a private field. The field is filled by a lookup
 * on first use, and again whenever it reads as null. For the AudioSource and CanvasGroup getters
 * that lookup is GetOrAdd, so they never come back empty. The other getters return null when the
 * object lacks that component, and then repeat GetComponent on every call.
 */
using UnityEngine;

namespace TelneRen.Utils
{
    // Component lookups done once. The audio source and canvas group are added when missing.
    public class OptimizedGameObject : MonoBehaviour
    {
        private Transform cachedTransform;
        private RectTransform cachedRectTransform;
        private AudioSource cachedAudioSource;
        private CharacterController cachedCharacterController;
        private Collider cachedCollider;
        private Rigidbody cachedRigidbody;
        private CanvasGroup cachedCanvasGroup;

        public Transform CachedTransform
        {
            // Unity's overloaded null check also treats a destroyed component as null, so a
            // destroyed cache entry triggers a fresh lookup instead of returning the dead object.
            get { return cachedTransform != null ? cachedTransform : (cachedTransform = transform); }
        }

        public RectTransform CachedRectTransform
        {
            // On an object without a RectTransform this stays null, so each access repeats the
            // GetComponent call.
            get { return cachedRectTransform != null ? cachedRectTransform : (cachedRectTransform = GetComponent<RectTransform>()); }
        }

        public AudioSource CachedAudioSource
        {
            get { return cachedAudioSource != null ? cachedAudioSource : (cachedAudioSource = GetOrAdd<AudioSource>()); }
        }

        public CharacterController CachedCharacterController
        {
            get { return cachedCharacterController != null ? cachedCharacterController : (cachedCharacterController = GetComponent<CharacterController>()); }
        }

        public Collider CachedCollider
        {
            get { return cachedCollider != null ? cachedCollider : (cachedCollider = GetComponent<Collider>()); }
        }

        public Rigidbody CachedRigidbody
        {
            get { return cachedRigidbody != null ? cachedRigidbody : (cachedRigidbody = GetComponent<Rigidbody>()); }
        }

        public CanvasGroup CachedCanvasGroup
        {
            get { return cachedCanvasGroup != null ? cachedCanvasGroup : (cachedCanvasGroup = GetOrAdd<CanvasGroup>()); }
        }

        private C GetOrAdd<C>() where C : Component
        {
            C component = GetComponent<C>();
            // A component is added only when GetComponent found none, so repeated calls do not
            // stack duplicates.
            return component != null ? component : gameObject.AddComponent<C>();
        }
    }
}
