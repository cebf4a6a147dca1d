/*
 * Spawns pooled ingredient bubbles at this position, fanning their initial bursts evenly across
 * angleSpread degrees centred on straight up. It alternates their horizontal drift left and right
 * and gives each bubble an ingredient. It can spawn a given count with random picks or one bubble
 * per list entry, and it draws the fan edges as a gizmo.
 */
using System.Collections.Generic;
using UnityEngine;
using TelneRen.Pooling;
using TelneRen.Utils;
using DG.Tweening;
using Gallanix.LabSystem;

namespace Gallanix.PlatformSystem
{
    public class IngredientBubbleSpawner : MonoBehaviour
    {
        public PooledObject ingredientBubble;

        [Range(0,270)]
        public float angleSpread;

        [Range(0, 400)]
        public float initialExplosionForce;

        [Range(0, 10)]
        public float ingredientGeneralXSpeed;
        [Range(0, 10)]
        public float ingredientGeneralYSpeed;

        /// <summary>
        /// The pool must exist before either spawn method calls Spawn.
        /// </summary>
        private void Awake()
        {
            PoolManager.Instance.CreatePoolForPrefab(ingredientBubble);
        }

        /// <summary>
        /// Draws the two 6-unit edge rays of the fan while the object is selected in the editor.
        /// </summary>
        void OnDrawGizmosSelected()
        {
            float aStart = 90 + angleSpread / 2;//is going upwards
            float aEnd = 90 - angleSpread / 2;//is going downwards

            Debug.DrawLine(transform.position, new Vector3(transform.position.x + 6 * Mathf.Cos(aEnd * Mathf.Deg2Rad), transform.position.y + 6 * Mathf.Sin(aEnd * Mathf.Deg2Rad), 0), Color.white);
            Debug.DrawLine(transform.position, new Vector3(transform.position.x + 6 * Mathf.Cos(aStart * Mathf.Deg2Rad), transform.position.y + 6 * Mathf.Sin(aStart * Mathf.Deg2Rad), 0), Color.white);

        }

        /// <summary>
        /// Bubble i gets angle aStart - i * angleSpread / (count - 1); with a spread of 90 and
        /// count 3 that is 135, 90 and 45 degrees. A single bubble goes straight up, which also
        /// avoids dividing by zero, and a count of zero or less spawns nothing.
        /// </summary>
        public void SpawnIngredientsRandom(int count, List<IngredientData> ingredientPool)
        {
            int direction = 1;

            for (int i = 0; i < count; i++)
            {
                GameObject bubble = PoolManager.Instance.Spawn(ingredientBubble).gameObject;
                bubble.transform.position = transform.position;

                float angle = 90;

                if (count > 1)
                {
                    float aStart = 90 + angleSpread / 2;//is going upwards
                    float aEnd = 90 - angleSpread / 2;//is going downwards
                    angle = aStart - ((aStart - aEnd) / (count-1)) * i;
                }

                float x = transform.position.x + Mathf.Cos(angle * Mathf.Deg2Rad);
                float y = transform.position.y + Mathf.Sin(angle * Mathf.Deg2Rad);


                // (x, y) is a point one unit from the spawner along the angle, so subtracting the
                // position leaves the direction vector.
                Vector3 initialDirection = (new Vector3(x, y, 0) - new Vector3(transform.position.x, transform.position.y, 0)).normalized;
                bubble.GetComponent<IngredientBubble>().StartSpawnAnimation(initialDirection, initialExplosionForce);

                // The sign flips each bubble (+X, -X, +X and so on), while the vertical drift is
                // the same for all.
                x = ingredientGeneralXSpeed * direction;
                y = ingredientGeneralYSpeed;
                direction *= -1;
                bubble.GetComponent<IngredientBubble>().SetMovmementSpeed(new Vector2(x, y));

                // The integer Range upper bound is exclusive, so any index is valid and repeats
                // are possible; an empty pool with a positive count fails at index 0.
                bubble.GetComponent<IngredientBubble>().SetIngredientData(ingredientPool[Random.Range(0, ingredientPool.Count)]);
            }
        }

        /// <summary>
        /// Same fan layout with the count taken from the list, and bubble i gets entry i, so each
        /// ingredient appears once; an empty list spawns nothing.
        /// </summary>
        public void SpawnIngredientsOneOfEach(List<IngredientData> ingredientPool)
        {
            int direction = 1;

            for (int i = 0; i < ingredientPool.Count; i++)
            {
                GameObject bubble = PoolManager.Instance.Spawn(ingredientBubble).gameObject;
                bubble.transform.position = transform.position;

                float angle = 90;

                if (ingredientPool.Count > 1)
                {
                    float aStart = 90 + angleSpread / 2;//is going upwards
                    float aEnd = 90 - angleSpread / 2;//is going downwards
                    angle = aStart - ((aStart - aEnd) / (ingredientPool.Count - 1)) * i;
                }

                float x = transform.position.x + Mathf.Cos(angle * Mathf.Deg2Rad);
                float y = transform.position.y + Mathf.Sin(angle * Mathf.Deg2Rad);

                Vector3 initialDirection = (new Vector3(x, y, 0) - new Vector3(transform.position.x, transform.position.y, 0)).normalized;
                bubble.GetComponent<IngredientBubble>().StartSpawnAnimation(initialDirection, initialExplosionForce);

                x = ingredientGeneralXSpeed * direction;
                y = ingredientGeneralYSpeed;
                direction *= -1;
                bubble.GetComponent<IngredientBubble>().SetMovmementSpeed(new Vector2(x, y));
                bubble.GetComponent<IngredientBubble>().SetIngredientData(ingredientPool[i]);
            }
        }
    }
}
