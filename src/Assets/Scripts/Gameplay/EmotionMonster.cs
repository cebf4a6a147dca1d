using UnityEngine;

namespace Gallanix.PlatformSystem
{
    // A level monster that walks its path (GameActor) until its Killable dies.
    [RequireComponent(typeof(Killable))]
    public class EmotionMonster : MonoBehaviour
    {
        [HideInInspector]
        public bool killed;

        private Killable _killable;

        private void Awake()
        {
            _killable = GetComponent<Killable>();
        }

        private void OnEnable()
        {
            _killable.OnDeath += HandleDeath;
        }

        private void OnDisable()
        {
            _killable.OnDeath -= HandleDeath;
        }

        private void HandleDeath(object sender, Killable.DamageArgs args)
        {
            killed = true;
        }
    }
}
