/*
 * A pooled collectible bubble holding an ingredient that drifts with a wobbling motion, blinks
 * before despawning, and on collection spawns a pop effect and a UI ingredient that moves to the
 * mixer. Awake hooks OnSpawn to the pooled object's spawn event; OnSpawn resets state and
 * randomizes lifetime, speeds and phases, after which the spawner calls StartSpawnAnimation,
 * SetMovmementSpeed and SetIngredientData. FixedUpdate rebuilds the velocity each step from a
 * decaying burst, a directional drift and a circular wobble whose amplitude itself oscillates.
 * Update counts down the lifetime and flickers the sprites in its last 2 seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TelneRen.Pooling;
using TelneRen.Audio;
using TelneRen.Extensions;
using TelneRen.Utils;
using DG.Tweening;
using Gallanix.LabSystem;

namespace Gallanix.PlatformSystem
{
    [RequireComponent(typeof(Collectible))]
    public class IngredientBubble : OptimizedPooledObject
    {
        /// <summary>
        /// Per-axis ranges sampled on spawn: angleSpeed is the wobble phase rate in degrees per
        /// second, amplitude bounds the wobble size, and amplitudeAngleSpeed is the rate of the
        /// phase that swings the amplitude between its bounds.
        /// </summary>
        public float angleSpeedMinX;
        public float angleSpeedMaxX;
        public float amplitudeMinX;
        public float amplitudeMaxX;
        public float amplitudeAngleSpeedMinX;
        public float amplitudeAngleSpeedMaxX;
        public float angleSpeedMinY;
        public float angleSpeedMaxY;
        public float amplitudeMinY;
        public float amplitudeMaxY;
        public float amplitudeAngleSpeedMinY;
        public float amplitudeAngleSpeedMaxY;

        /// <summary>
        /// Lifetime in seconds, drawn between these bounds on each spawn.
        /// </summary>
        [Range(3,15)]
        public float minDespawnTime;
        [Range(3, 15)]
        public float maxDespawnTime;

        Vector2 angleSpeed;
        Vector2 amplitude;
        Vector2 angle;
        Vector2 amplitudeAngle;
        Vector2 amplitudeAngleSpeed;
        Vector2 explosionSpeed;
        Vector2 movementSpeed;
        /// <summary>
        /// Velocity accumulators, zeroed at the start of each FixedUpdate and added to by the three
        /// Add methods.
        /// </summary>
        float x;
        float y;

        //Despawn variables;
        float despawnTimer;

        //Speed multiplier
        float speedMultiplier;

        //Blink variables
        float blinkTime = 0.05f;
        /// <summary>
        /// blink marks that the flicker phase has started; blinkOn says whether the next toggle
        /// hides (true) or shows the sprites.
        /// </summary>
        bool blink;
        bool blinkOn;
        float blinkTimer;

        //Ingredient Data
        IngredientData ingredientData;

        //SpriteComponents
        public SpriteRenderer ingredientSpriteRenderer;
        public SpriteRenderer bubbleSpriteRenderer;

        /// <summary>
        /// Set in Awake, which runs before OnEnable, so the subscription in OnEnable has a
        /// component to use.
        /// </summary>
        Collectible _cachedCollectible;

        //Bubble Pop Effect
        public PooledObject bubblePopEffect;

        //Collected Ingredient
        public PooledObject collectedIngredientPObj;

        public AudioClip bubblePopAudioClip;

        public UnityEngine.Audio.AudioMixerGroup audioMixerGroup;

        TelneRen.Audio.AudioManager.AudioSourceOption[] _audioSourceOptions;

        /// <summary>
        /// Pools for the pop effect and the collected ingredient are created here so CollectEvent
        /// can spawn from them.
        /// </summary>
        private void Awake()
        {
            CachedPooledObject.OnSpawn += OnSpawn;

            _cachedCollectible = GetComponent<Collectible>();
            PoolManager.Instance.CreatePoolForPrefab(bubblePopEffect);
            PoolManager.Instance.CreatePoolForPrefab(collectedIngredientPObj);
        }

        void OnEnable()
        {
            _cachedCollectible.OnCollect += CollectEvent;
        }

        void OnDisable()
        {
            _cachedCollectible.OnCollect -= CollectEvent;
        }

        private void Update()
        {
            UpdateDespawn();
            UpdateBlink();
        }

        private void FixedUpdate()
        {
            x = 0;
            y = 0;

            AddExplosionVelocity();
            AddDirectionalVelocity();
            AddCircularVelocity();

            // Inside FixedUpdate, Time.deltaTime returns the fixed timestep, so at 0.02 the factor
            // 50 * 0.02 is 1 and the summed values act as units per second.
            CachedRigidbody.velocity = new Vector3(x, y, 0) * 50 * Time.deltaTime;
        }

        public void OnSpawn()
        {
            // Drift and wobble start at a fifth of full strength; StartSpawnAnimation tweens this
            // to 1.
            speedMultiplier = 0.2f;
            explosionSpeed = Vector2.zero;
            blink = false;

            ingredientSpriteRenderer.enabled = true;
            bubbleSpriteRenderer.enabled = true;

            SetRandomDespawnTime();
            SetRandomSpeed();
            SetRandomAngle();

            // Keeps the bubble from being collected during its first half second.
            StartCoroutine(DisableColliderForSeconds(0.5f));
        }

        /// <summary>
        /// Does nothing while the timer is not positive. Flicker begins once the timer drops to 2
        /// seconds, and the bubble returns to the pool when it reaches 0.
        /// </summary>
        public void UpdateDespawn()
        {
            if (despawnTimer > 0)
            {
                despawnTimer -= Time.deltaTime;

                if (despawnTimer <= 2 && !blink)
                {
                    blink = true;
                    blinkOn = true;
                    blinkTimer = blinkTime;
                }

                if (despawnTimer <= 0)
                {
                    CachedPooledObject.Despawn();
                }
            }
        }

        /// <summary>
        /// Toggles both renderers every 0.05 seconds, hiding first, so one off-on cycle takes 0.1
        /// seconds, ten per second.
        /// </summary>
        public void UpdateBlink()
        {
            if (blink)
            {
                blinkTimer -= Time.deltaTime;

                if (blinkTimer <= 0)
                {
                    //Turn off
                    if (blinkOn)
                    {
                        ingredientSpriteRenderer.enabled = false;
                        bubbleSpriteRenderer.enabled = false;
                    }

                    //Turn on
                    else
                    {
                        ingredientSpriteRenderer.enabled = true;
                        bubbleSpriteRenderer.enabled = true;
                    }

                    blinkOn = !blinkOn;
                    blinkTimer = blinkTime;
                }
            }
        }


        public void StartSpawnAnimation(Vector3 initialDirection, float initialExplosionForce)
        {
            // The burst decays to zero over 0.4 s with OutExpo while speedMultiplier ramps to 1
            // over 1 s after a 0.2 s delay. For example, direction (0,1) and force 400 start
            // explosionSpeed at (0,400).
            explosionSpeed = initialDirection* initialExplosionForce;
            DOTween.To(() => explosionSpeed, x => explosionSpeed = x, Vector2.zero, 0.4f).SetEase(Ease.OutExpo);
            DOTween.To(() => speedMultiplier, x => speedMultiplier = x, 1, 1f).SetDelay(0.2f).SetEase(Ease.InSine);
        }

        public void SetIngredientData(IngredientData ingredientData)
        {
            this.ingredientData = ingredientData;
            ingredientSpriteRenderer.sprite = ingredientData.sprite;
        }
        public void SetMovmementSpeed(Vector2 newSpeed)
        {
            movementSpeed = newSpeed;
        }

        private void SetRandomDespawnTime()
        {
            despawnTimer = UnityEngine.Random.Range(minDespawnTime, maxDespawnTime);
        }

        private void SetRandomSpeed()
        {
            angleSpeed = new Vector2(Random.Range(angleSpeedMinX, angleSpeedMaxX), Random.Range(angleSpeedMinY, angleSpeedMaxY));
            amplitudeAngleSpeed.x = Random.Range(amplitudeAngleSpeedMinX, amplitudeAngleSpeedMaxX);
            amplitudeAngleSpeed.y = Random.Range(amplitudeAngleSpeedMinY, amplitudeAngleSpeedMaxY);
        }

        private void SetRandomAngle()
        {
            angle.x = Random.Range(0, 360);
            angle.y = Random.Range(0, 360);

            amplitudeAngle.x = Random.Range(0, 360);
            amplitudeAngle.y = Random.Range(0, 360);
        }

        private void AddExplosionVelocity()
        {
            x += explosionSpeed.x;
            // Vertical burst is cut to a quarter, so the example burst of 400 adds only 100 to y.
            y += explosionSpeed.y * 0.25f;
        }

        private void AddDirectionalVelocity()
        {
            x += movementSpeed.x * speedMultiplier;
            y += movementSpeed.y * speedMultiplier;
        }

        private void AddCircularVelocity()
        {
            // Uses the amplitude computed in the previous step; x uses cosine and y sine, so equal
            // phases and amplitudes trace a circle.
            x += amplitude.x * Mathf.Cos(angle.x * Mathf.Deg2Rad) * speedMultiplier;
            y += amplitude.y * Mathf.Sin(angle.y * Mathf.Deg2Rad) * speedMultiplier;

            // The amplitude is min + sin(phase) * (max - min), so it spans min - (max - min) up to
            // max; for example, min 1 and max 3 give -1 to 3.
            amplitude.x = amplitudeMinX + Mathf.Sin(amplitudeAngle.x * Mathf.Deg2Rad) * (amplitudeMaxX - amplitudeMinX);
            amplitude.y = amplitudeMinY + Mathf.Sin(amplitudeAngle.y * Mathf.Deg2Rad) * (amplitudeMaxY - amplitudeMinY);

            angle.x += angleSpeed.x * Time.deltaTime;
            amplitudeAngle.x += amplitudeAngleSpeed.x * Time.deltaTime;

            angle.y += angleSpeed.y * Time.deltaTime;
            amplitudeAngle.y += amplitudeAngleSpeed.y * Time.deltaTime;

            // Subtracting 360 keeps growing phases bounded without changing their sine or cosine.
            if (angle.x >= 360)
                angle.x -= 360;
            if (amplitudeAngle.x >= 360)
                amplitudeAngle.x -= 360;

            if (angle.y >= 360)
                angle.y -= 360;
            if (amplitudeAngle.y >= 360)
                amplitudeAngle.y -= 360;
        }

        /// <summary>
        /// Spawns the pop effect at the bubble, spawns the UI ingredient under the TopBar object,
        /// places it at the bubble's screen spot, sends it to the mixer with this bubble's
        /// ingredient, plays the pop sound and returns the bubble to the pool.
        /// </summary>
        private void CollectEvent(Player player)
        {
            PooledObject pObj = PoolManager.Instance.Spawn(bubblePopEffect);
            pObj.transform.position = transform.position;
            pObj.transform.localScale = Vector3.one;


            PooledObject collectedIngredient = PoolManager.Instance.Spawn(collectedIngredientPObj);

            collectedIngredient.transform.SetParent(GameObject.FindGameObjectWithTag("TopBar").transform);
            collectedIngredient.transform.localScale = Vector3.one;

            RectTransform canvasRect = GameObject.FindGameObjectWithTag("TopBar").GetComponent<RectTransform>();

            // Viewport coordinates run 0 to 1; scaling by the TopBar size and subtracting half
            // measures from its centre, so x 0.75 on an 800-wide bar gives 200.
            Vector2 viewportPosition = Camera.main.WorldToViewportPoint(transform.position);
            Vector2 worldObject_ScreenPosition = new Vector2(
            ((viewportPosition.x * canvasRect.sizeDelta.x) - (canvasRect.sizeDelta.x * 0.5f)),
            ((viewportPosition.y * canvasRect.sizeDelta.y) - (canvasRect.sizeDelta.y * 0.5f)));

            collectedIngredient.GetComponent<RectTransform>().anchoredPosition = worldObject_ScreenPosition;

            collectedIngredient.GetComponent<CollectedIngredient>().MoveToMixer(ingredientData);


            #region Sound feedback
            MonoSingleton<AudioManager>.Instance.PlayAudioClip(bubblePopAudioClip, AudioManager.AudioSourceOption.Output(audioMixerGroup));
            #endregion

            CachedPooledObject.Despawn();
        }

        IEnumerator DisableColliderForSeconds(float seconds)
        {
            CachedCollider.enabled = false;
            yield return new WaitForSeconds(seconds);
            CachedCollider.enabled = true;
        }
    }
}
