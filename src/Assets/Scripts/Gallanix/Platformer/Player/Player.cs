/*
 * Drives the platformer hero through a CharacterController. Start routes the StackedControllers A
 * and B buttons to Jump and Attack. Each Update, unless a wake-up is playing, applies gravity to
 * fallSpeed, parents the player to a platform below, moves from horizontal input, picks the Spine
 * animation and sound, flattens z and stores wasGrounded for the next frame's landing check.
 * Triggers start battles, teleport through cups, load levels, show tutorials and attach to
 * platforms. WakeUp, used when a checkpoint loads, drops the player to the ground and pauses
 * Update during a sleep and wake-up sequence.
 */
using System.Collections;
using UnityEngine;
using TelneRen.Utils;
using TelneRen.UserInput;
using TelneRen.Gameplay;
using TelneRen.Spine;
using TelneRen.Audio;

namespace Gallanix.PlatformSystem
{
    public class Player : OptimizedGameObject
    {
        /// <summary>
        /// Set in Awake to the most recently awakened Player; nothing here clears it.
        /// </summary>
        public static Player Instance;

        public PlayerMovementSet moveSet;
        public TongueWeapon weapon;

        public AudioClip jumpSFX;
        public AudioClip landFX;
        public AudioClip walkSFX;


        /// <summary>
        /// Direction of the last non-zero input, reused while the player slides to a stop.
        /// </summary>
        float lastXSpeed;
        /// <summary>
        /// Vertical speed in units per second, positive when rising and negative when falling; Jump
        /// sets it to jumpSpeed and ApllyGravity lowers it.
        /// </summary>
        float fallSpeed;

        /// <summary>
        /// Horizontal speed magnitude, grown multiplicatively while input is held and cut to 85%
        /// each frame without input.
        /// </summary>
        float _moveSpeed;

        SpineAnimationPlayer spineAimationPlayer;

        [SerializeField]
        Spine.Unity.SkeletonAnimation gallanixSkeletonAnimation;

        [SerializeField]
        Spine.Unity.SkeletonAnimation pegasusSkeletonAnimation;

        StackedControllers gameController;

        /// <summary>
        /// Mirrors whether Player-OneWayPlatform collisions are switched off; the physics setting
        /// itself is global for the two layers.
        /// </summary>
        bool oneWayPlatformIgnored;

        public bool wakingUp;

        [HideInInspector]
        public bool lost;

        public float xSpeed;

        /// <summary>
        /// Grounded state from the end of the previous Update, compared with the current state to
        /// detect a landing.
        /// </summary>
        bool wasGrounded = true;

        public bool canControl = true;

        /// <summary>
        /// Set when a battle spawner is entered, so that control is removed only after the player
        /// lands; HandleOnBattleEnded gives control back.
        /// </summary>
        public bool removeControlWhenGrounded;

        /// <summary>
        /// Allows one Pegasus air jump; reset on ground contact and on every ground jump.
        /// </summary>
        bool dobleJump = true;

        bool swinging;

        Vector3 swingAnchor;
        float swingLength;

        public bool turnPegasusOn;
        public bool turnPegasusOff;

        /// <summary>
        /// 1 normally and 2 while the PR_P01 powerup is active; scales horizontal movement.
        /// </summary>
        private float speedMultiplier = 1.0f;

        private GameManager _gameManagerObj;
        private GameManager GameManagerObj
        {
            get
            {
                if (_gameManagerObj == null)
                {
                    var gameObj = GameObject.FindWithTag("GameManager");
                    if (gameObj != null)
                    {
                        _gameManagerObj = gameObj.GetComponent<GameManager>();
                    }
                }
                return _gameManagerObj;
            }
        }

        private bool IsGrounded
        {
            get
            {
                // CharacterController.isGrounded reflects the last Move call, so it lags one frame
                // behind movement.
                return CachedCharacterController.isGrounded;
            }
        }

		private void Awake()
		{
            Instance = this;

            spineAimationPlayer = GetComponentInChildren<SpineAnimationPlayer>();
		}

        void Start()
        {
            gameController = FindObjectOfType<StackedControllers>();
            // Gives the controller the player's transform and routes the A and B button presses to
            // Jump and Attack.
            gameController.SetControlledTransform(CachedTransform);
            gameController.SetAButtonDownDelegate(Jump);
            gameController.SetBButtonDownDelegate(Attack);

            GetComponent<Spine.Unity.SpineAvatar>().skin.SetSerializedFeatures(MonoSingleton<PlayerDataManager>.Instance.AvatarSerializedFeatures);

            // The player starts with the normal skeleton; TogglePegasus switches between the two.
            pegasusSkeletonAnimation.gameObject.SetActive(false);
		}

		void OnEnable()
        {
            if (GameManagerObj != null)
            {
                GameManagerObj.OnBattleEnded += HandleOnBattleEnded;
            }

            MonoSingleton<EmojiPowerupManager>.Instance.OnPowerupActivated += OnPowerupActivated;
            MonoSingleton<EmojiPowerupManager>.Instance.OnPowerupDeactivated += OnPowerupDeactivated;

            // Reapplies the avatar features on every enable, not only once as Start does.
            GetComponent<Spine.Unity.SpineAvatar>().skin.SetSerializedFeatures(MonoSingleton<PlayerDataManager>.Instance.AvatarSerializedFeatures);
        }

        private void OnDisable()
        {
            // Uses the cached field rather than the property, so disabling never searches the
            // scene; it unsubscribes only if a GameManager was found before.
            if (_gameManagerObj != null)
            {
                _gameManagerObj.OnBattleEnded -= HandleOnBattleEnded;
            }

            // Guards against the EmojiPowerupManager instance already being gone at disable time.
            if (MonoSingleton<EmojiPowerupManager>.Instance != null)
            {
                MonoSingleton<EmojiPowerupManager>.Instance.OnPowerupActivated -= OnPowerupActivated;
                MonoSingleton<EmojiPowerupManager>.Instance.OnPowerupDeactivated -= OnPowerupDeactivated;
            }
        }

        void Update()
        {
            // While wakingUp is set, gravity, movement and animation all pause, so
            // DelayedWakeUpCoroutine alone controls the animation.
            if (wakingUp)
                return;

            // One-shot flags, cleared on read, that let other code or the Inspector switch the
            // Pegasus skeleton.
            if (turnPegasusOn)
            {
                turnPegasusOn = false;
                TogglePegasus(true);
            }
            if (turnPegasusOff)
            {
                turnPegasusOff = false;
                TogglePegasus(false);
            }

            // Gravity runs before movement, so this frame's Move uses the updated fallSpeed.
            ApllyGravity();

            ProcessMovingPlatforms();
            ProcessMovement();
            ProccesAnimation();

            // Keeps the player on the z = 0 plane, whatever WakeUp or platform parenting did to z.
            CachedTransform.position = new Vector3(CachedTransform.position.x, CachedTransform.position.y, 0);

            // Stored after animation, so ProccesAnimation still sees the previous frame's value
            // when it checks for a landing.
            wasGrounded = IsGrounded;
        }

        void ProcessMovingPlatforms()
        {
            RaycastHit hit;
            hit = new RaycastHit();

            // Only hits within 2.5 units straight down from the pivot count; a Platform-tagged hit
            // becomes the parent, so the platform's motion carries the player.
            float distance = 2.5f;
            Vector3 dir = new Vector3(0, -1, 0);
            Vector3 rayPos = Vector3.zero;

            Debug.DrawRay(transform.position, dir * distance, Color.green);

            rayPos = new Vector3(transform.position.x, transform.position.y, transform.position.z);

            if (Physics.Raycast(rayPos, dir, out hit, distance) && hit.transform.tag == "Platform")
            {
                if (transform.parent == null)
                {
                    transform.parent = hit.transform;

                    Debug.Log("on platform");
                }
                else if (transform.parent != hit.transform)
                {
                    transform.parent = hit.transform;

                    Debug.Log("on platform");
                }
            }
            else
            {
                // A miss or a non-Platform hit unparents the player, which also undoes a parent
                // set by OnTriggerEnter.
                if (transform.parent != null)
                {
                    transform.parent = null;

                    Debug.Log("off platform");
                }
            }
        }

        void ApllyGravity()
        {
            if (!IsGrounded)
            {
                // Example: with gravity 9.8 at 50 frames per second, fallSpeed drops by 0.196 each
                // frame until the clamp holds it at -terminalVelocity.
                fallSpeed += -moveSet.gravity * Time.deltaTime;

                fallSpeed = Mathf.Clamp(fallSpeed, -moveSet.terminalVelocity, 1000f);

                Vector3 forward = transform.TransformDirection(Vector3.down);

                // Casts three 1.2-unit rays, 0.5 apart, under the player. Once the player is
                // falling and any ray hits, collisions with one-way platforms are restored so the
                // player lands on them.
                for (int i = -1; i < 2; i++)
                {
                    if (Physics.Raycast(new Vector3(transform.position.x + (i * 0.5f), transform.position.y, transform.position.z), forward, 1.2f) && fallSpeed <= 0)
                    {
                        Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Player"), LayerMask.NameToLayer("OneWayPlatform"), false);
                        oneWayPlatformIgnored = false;
                    }
                }
            }
            else
            {
                dobleJump = true;

                if (fallSpeed < 0)
                {
                    // Keeps a small downward speed on the ground, so Move keeps touching it and
                    // isGrounded stays true; upward speed from a jump is left alone.
                    fallSpeed = -0.5f;
                }
            }
        }

        void ProcessMovement()
        {
            if (canControl)
            {
                // On mobile, the first controller's input is enabled or disabled to follow
                // canControl.
                if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    if (!gameController.controllers[0].inputEnabled)
                    {
                        gameController.controllers[0].inputEnabled = true;
                    }
                }

                xSpeed = gameController.GetRawHorizontalAxis(0);

                // Airborne input is 1.3 times stronger; for example, a full stick value of 1 moves
                // as 1.3.
                if (!IsGrounded)
                    xSpeed = xSpeed * 1.3f;

                if (xSpeed == 0)
                {
                    // Without input the player keeps sliding in lastXSpeed's direction while speed
                    // shrinks to 85% each frame: 10 becomes 8.5, then about 7.2.
                    _moveSpeed *= 0.85f;

                    if (CachedCharacterController.enabled)
                    {
                        CachedCharacterController.Move(new Vector3(lastXSpeed * _moveSpeed * speedMultiplier, fallSpeed, 0) * Time.deltaTime);
                    }
                }
                else
                {
                    lastXSpeed = xSpeed;

                    // Growth is multiplicative: acceleration 5 at 0.02 s per frame multiplies the
                    // speed by 1.1. The 0.01 floor lets growth start from zero, and the ceiling is
                    // moveSet.moveSpeed.
                    _moveSpeed = Mathf.Clamp(_moveSpeed * (1 + (moveSet.acceleration * Time.deltaTime)), 0.01f, moveSet.moveSpeed);

                    if (CachedCharacterController.enabled)
                    {
                        CachedCharacterController.Move(new Vector3(xSpeed * _moveSpeed * speedMultiplier, fallSpeed, 0) * Time.deltaTime);
                    }
                }

                // Facing is stored as y rotation: 0 means facing right and 180 means facing left.
                if (xSpeed > 0)
                {
                    if (transform.rotation.eulerAngles.y > 0) //Moving to the right but looking to the left
                    {
                        transform.eulerAngles = new Vector3(0, 0, 0);
                    }
                }
                if (xSpeed < 0)
                {
                    if (transform.rotation.eulerAngles.y < 180) //Moving to the left but looking to the right
                    {
                        transform.eulerAngles = new Vector3(0, 180, 0);
                    }
                }
            }
            else
            {
                if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    if (gameController.controllers[0].inputEnabled)
                    {
                        gameController.controllers[0].inputEnabled = false;
                    }
                }
            }
        }

        void ProccesAnimation()
        {
            if (IsGrounded)
            {
                // Plays Run and a looping walk sound; the sound restarts only if another clip
                // replaced it or it stopped.
                if (Mathf.Abs(xSpeed) > 0)
                {
                    if (spineAimationPlayer.currentAnimationName != "Run")
                    {
                        spineAimationPlayer.Play(0, "Run", 0.75f, true);
                    }


                    if (CachedAudioSource.clip != walkSFX || !CachedAudioSource.isPlaying)
                    {

                        PlayAudio(walkSFX, true);
                    }
                        
                }
                else
                {
                    if (spineAimationPlayer.currentAnimationName != "Idle")
                    {
                        // Land and Wake Up keep playing until their time passes 1.0; only then
                        // does Idle take over.
                        if (spineAimationPlayer.currentAnimationName == "Land" || spineAimationPlayer.currentAnimationName == "Wake Up")
                        {
                            if (spineAimationPlayer.currentAnimationTime > 1.0f)
                            {
                                spineAimationPlayer.Play(0, "Idle", 1, true);
                            }
                        }
                        else
                        {
                            spineAimationPlayer.Play(0, "Idle", 1, true);
                        }

                        // The walk sound stops only once Idle is actually playing.
                        if (spineAimationPlayer.currentAnimationName == "Idle")
                        {
                            CachedAudioSource.Stop();
                        }
                    }

                    // A landing is the first grounded frame after an airborne one. Land plays only
                    // in this no-input branch and replaces the Idle just chosen.
                    if (!wasGrounded && IsGrounded)
                    {

                        PlayAudio(landFX, true);

                        spineAimationPlayer.Play(0, "Land", 1, false);
                    }
                        
                }

                // Takes effect on the first grounded frame after a battle spawner was entered.
                if (removeControlWhenGrounded)
                {
                    canControl = false;
                    removeControlWhenGrounded = false;
                }
            }
            else
            {
                // While rising, the current animation such as Jump is kept; Fall starts once
                // fallSpeed turns negative.
                if (fallSpeed < 0)
                {
                    if (spineAimationPlayer.currentAnimationName != "Fall")
                    {
                        spineAimationPlayer.Play(0, "Fall", 1, true);
                    }
                }
            }
        }

        void OnTriggerEnter(Collider collider)
        {
            if (collider.CompareTag("EnemySpawner"))
            {
                // Control is removed on landing, through removeControlWhenGrounded, rather than at
                // once.
                collider.GetComponent<PlataformerEnemySpawner>().StartBattle();
                removeControlWhenGrounded = true;
            }

            if (collider.CompareTag("Cup"))
            {
                CupTransporter cup = collider.gameObject.GetComponentInParent<CupTransporter>();

                if (cup != null)
                {
                    StartCoroutine(MoveToChunkCoroutine(cup.destination));
                }
            }

            if (collider.CompareTag("LevelCup"))
            {

                CupTransporter cup = collider.gameObject.GetComponentInParent<CupTransporter>();

                if (cup != null)
                {
                    // A negative levelToLoad returns to MainMenu; otherwise, for example, 2 loads
                    // "Level-2".
                    if (cup.levelToLoad < 0)
                    {
                        MonoSingleton<LoadingManager>.Instance.LoadLevel("MainMenu");
                    }
                    else
                    {
                        MonoSingleton<LoadingManager>.Instance.LoadLevel("Level-" + cup.levelToLoad);
                    }
                }
            }

            if (collider.CompareTag("Tutorial"))
            {
                collider.GetComponent<AwardMissingIngredients>().CheckAndAward();

                if (MojiMixTutorialPanel.Instance != null)
                {
                    MojiMixTutorialPanel.Instance.HandleShow();
                }

                // The trigger object is destroyed, so each tutorial trigger awards and shows only
                // once.
                Destroy(collider.gameObject);
            }

            // Platform triggers also parent the player, but ProcessMovingPlatforms can change the
            // parent again each frame from its raycast.
            if (collider.CompareTag("Platform"))
            {
                transform.parent = collider.transform;
                Debug.Log("onplatform");
            }
        }

        void OnTriggerExit(Collider collider)
        {
            if (collider.CompareTag("Platform"))
            {
                transform.parent = null;
                Debug.Log("offplatform");
            }
        }

        public void MovePlayerToNewLocation(Transform location)
        {
            StartCoroutine(MoveToChunkCoroutine(location));
        }

        /// <summary>
        /// The order is fade out, move the player through LevelChunksManager, snap the camera to
        /// its target, then fade in, so the move happens while the screen is faded.
        /// </summary>
        IEnumerator MoveToChunkCoroutine(Transform newPos)
        {
            GameCamera camera = Camera.main.GetComponent<GameCamera>();

            camera.SetTransitionById("FADE");

            // Transition out
            yield return camera.TransitionOutCoroutine();

            var levelManager = GameObject.FindWithTag("LevelManager").GetComponent<LevelChunksManager>();

            // Transition logic
            levelManager.MovePlayerToChunk(newPos);

            camera.MoveToTargetImmediate();

            // Transition in
            yield return camera.TransitionInCoroutine();

        }

        void Jump()
        {
            bool jumpedWithCollider = false;

            // Ground jump check: three 3-unit rays, 0.7 apart, cast from the pivot; the first hit
            // while the player is not rising starts the jump. These rays are longer than the
            // 1.2-unit landing rays in ApllyGravity.
            float distance = 3;
            Vector3 dir = new Vector3(0, -1, 0);
            Vector3 rayPos = Vector3.zero;

            Debug.DrawRay(transform.position, dir * distance, Color.green);

            for (int i = -1; i < 2; i++)
            {
                rayPos = new Vector3(transform.position.x + (i * 0.7f), transform.position.y, transform.position.z);

                if (Physics.Raycast(rayPos, dir, distance) && fallSpeed <= 0) //Ground Jump
                {
                    fallSpeed = moveSet.jumpSpeed;
                    // Switches off Player-OneWayPlatform collisions so the player can rise through
                    // one-way platforms; ApllyGravity restores them when the player falls onto
                    // something below.
                    Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Player"), LayerMask.NameToLayer("OneWayPlatform"), true);
                    oneWayPlatformIgnored = true;
                    spineAimationPlayer.Play(0, "Jump", 1, false);

                    PlayAudio(jumpSFX, false);

                    dobleJump = true;
                    jumpedWithCollider = true;
                    break;
                }
            }
            // Air jump happens only when no ground ray hit, the PowersPanel Pegasus flag is on and
            // the air jump is unused; once used, it stays spent until the next ground contact.
            if (!jumpedWithCollider && MonoSingleton<PowersPanel>.Instance.pPegasusActive && dobleJump) //Air Jump
            {
                fallSpeed = moveSet.jumpSpeed;
                Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Player"), LayerMask.NameToLayer("OneWayPlatform"), true);
                oneWayPlatformIgnored = true;
                spineAimationPlayer.Play(0, "Jump", 1, false);

                PlayAudio(jumpSFX, false);

                dobleJump = false;
            }
        }

        void Attack()
        {
            weapon.Attack();
        }

        private void HandleOnBattleEnded(object sender, System.EventArgs e)
        {
            canControl = true;
        }

        /// <summary>
        /// Reuses the single AudioSource, so a jump or landing sound cuts off the walk loop, which
        /// restarts on the next grounded moving frame.
        /// </summary>
        void PlayAudio(AudioClip audioClip, bool loop = false)
        {
            CachedAudioSource.clip = audioClip;
            CachedAudioSource.loop = loop;
            CachedAudioSource.Play();
        }

        public void TogglePegasus(bool on)
        {
            if (on)
            {
                pegasusSkeletonAnimation.gameObject.SetActive(true);
                gallanixSkeletonAnimation.gameObject.SetActive(false);
                spineAimationPlayer.skeletonAnimation = pegasusSkeletonAnimation;
            }
            else
            {
                pegasusSkeletonAnimation.gameObject.SetActive(false);
                gallanixSkeletonAnimation.gameObject.SetActive(true);
                spineAimationPlayer.skeletonAnimation = gallanixSkeletonAnimation;
            }
        }

        /// <summary>
        /// RaycastAll returns hits in no set order, so they are sorted nearest first. The first hit
        /// not on the player's own transform places the player at that point plus one unit on every
        /// axis; Update later flattens z.
        /// </summary>
        public void WakeUp()
        {
            var hits = Physics.RaycastAll(transform.position, Vector3.down, 100);
            System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));

            foreach (var hit in hits)
            {
                if (hit.transform != transform)
                {
                    transform.position = hit.point + Vector3.one;
                    break;
                }
            }

            StartCoroutine(DelayedWakeUpCoroutine());
        }

        /// <summary>
        /// Waits until grounded, with Update still applying gravity, then sets wakingUp so Update
        /// stops. It plays Sleep for 1 second, then Wake Up for twice its reported duration, and
        /// finally returns control.
        /// </summary>
        public IEnumerator DelayedWakeUpCoroutine()
        {
            while (!IsGrounded)
            {
                yield return null;
            }

            wakingUp = true;
            canControl = false;

            spineAimationPlayer.Play(0, "Sleep", 1f, false);

            yield return new WaitForSeconds(1f);

            spineAimationPlayer.Play(0, "Wake Up", 0.5f, false);

            var waitTime = spineAimationPlayer.GetAninmationDuration("Wake Up") * 2;

            yield return new WaitForSeconds(waitTime);

            canControl = true;
            wakingUp = false;
        }

        private void OnPowerupActivated(BattleSystem.PlayerProductData productData)
        {
            Debug.Log("Activated: " + productData.ID);
            // Each handled ID has a matching case in OnPowerupDeactivated that restores speed,
            // skeleton or damage; other IDs are ignored.
            switch (productData.ID)
            {
                case "PR_P01":
                    speedMultiplier = 2f;
                    TogglePegasus(true);
                    Debug.Log("Add double jump");
                    break;
                case "PR_P02":
                    //Add Double Damage
                    weapon.damager.damage = 2;
                    break;
                default:
                    break;
            }
        }

        private void OnPowerupDeactivated(BattleSystem.PlayerProductData productData)
        {
            Debug.Log("Deactivated: " + productData.ID);
            switch (productData.ID)
            {
                case "PR_P01":
                    speedMultiplier = 1f;
                    TogglePegasus(false);
                    Debug.Log("Remove double jump");
                    break;
                case "PR_P02":
                    //Revert Double Damage
                    weapon.damager.damage = 1;
                    break;
            }
        }
    }
}
