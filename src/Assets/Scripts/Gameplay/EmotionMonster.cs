using System.Collections.Generic;
using Gallanix.LabSystem;
using UnityEngine;

namespace Gallanix.PlatformSystem
{
    // A level monster that walks its path (GameActor) until its Killable dies; then it bursts into bubbles of its
    // ingredients, when it has a spawner.
    [RequireComponent(typeof(Killable))]
    public class EmotionMonster : MonoBehaviour
    {
        [HideInInspector]
        public bool killed;

        public IngredientBubbleSpawner ingredientSpawner;
        public List<IngredientData> ingredients;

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
            if (!killed && ingredientSpawner != null)
            {
                ingredientSpawner.SpawnIngredientsOneOfEach(ingredients);
            }
            killed = true;
        }
    }
}
