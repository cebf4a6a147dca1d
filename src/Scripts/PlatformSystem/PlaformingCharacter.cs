using System.Collections;
using TelneRen.Pooling;
using TelneRen.Spine;
using TelneRen.Tweening;
using TelneRen.Utils;
using UnityEngine;

namespace Gallanix.PlatformSystem {
	/// <summary>
	/// A platforming enemy. It grows in on each pool spawn and, on battle start, bloats and then
	/// hands monsterData and refSpawner to the GameManager.
	/// </summary>
	public class PlaformingCharacter : OptimizedGameObject {
		public Gallanix.BattleSystem.MonsterData monsterData;
		[HideInInspector]
		public PlataformerEnemySpawner refSpawner;
		GameManager _gameManagerObj = null;


		private GameManager GameManagerObj {
			get {
				if (_gameManagerObj == null) {
					GameObject gameManager = GameObject.FindWithTag("GameManager");
					if (gameManager != null) {
						_gameManagerObj = gameManager.GetComponent<GameManager>();
					}
				}
				return _gameManagerObj;
			}
		}

		private void Awake() {
			//Default the scale of the character to zero so it grows when it is "animated"
			CachedTransform.localScale = Vector3.zero;
		}

		private void OnEnable() {
			// Grow runs on every pool spawn, but only while this object is enabled.
			GetComponent<PooledObject>().OnSpawn += Grow;
		}

		private void OnDisable() {
			GetComponent<PooledObject>().OnSpawn -= Grow;
		}

		public void StartBattle() {
			CachedAudioSource.Play();
			StartCoroutine(StartBattleCoroutine());
		}

		private IEnumerator StartBattleCoroutine() {
			//Animated the character entering battle
			if (GetComponentInChildren<SpineAnimationPlayer>().HasAnimation("Grow")) {
				GetComponentInChildren<SpineAnimationPlayer>().Play(0, "Grow");
			} else if (GetComponentInChildren<SpineAnimationPlayer>().HasAnimation("Celebrate")) {
				GetComponentInChildren<SpineAnimationPlayer>().Play(0, "Celebrate");
			} else if (GetComponentInChildren<SpineAnimationPlayer>().HasAnimation("Win")) {
				GetComponentInChildren<SpineAnimationPlayer>().Play(0, "Win");
			}
			// Scales from 1 to 1.5 over 2 seconds; a value of 1 gives 1 + 0.5 * 1 = 1.5.
			StartCoroutine(TweenUtils.TweenFloat(0, 1, 2f, 0, EaseType.CubicOut, OverGrowUpdate, PlayIdle));
			// The wait matches the tween length, so the battle switch comes after the bloat ends.
			yield return new WaitForSeconds(2f);
			//Play idle and start battle
			GetComponentInChildren<SpineAnimationPlayer>().Play(0, "Idle", 1f, true);
			// Throws if no object tagged GameManager exists.
			GameManagerObj.SwitchToBattle(monsterData, refSpawner);
		}

		#region Animation Methods

		//Used to bloat a bit when entering battle
		private void OverGrowUpdate(float value) {
			CachedTransform.localScale = Vector3.one * (1 + 0.5f * value);
		}

		//Used to "grow" the character when respawned
		private void Grow() {
			// A pooled object can come back still bloated to 1.5 from its battle, so scale
			// restarts at zero.
			CachedTransform.localScale = Vector3.zero;
			if (GetComponentInChildren<SpineAnimationPlayer>().HasAnimation("Grow")) {
				GetComponentInChildren<SpineAnimationPlayer>().Play(0, "Grow");
			} else if (GetComponentInChildren<SpineAnimationPlayer>().HasAnimation("Celebrate")) {
				GetComponentInChildren<SpineAnimationPlayer>().Play(0, "Celebrate");
			}
			// Grows from 0 to 1 over 2 seconds with cubic-out easing, then returns to Idle.
			StartCoroutine(TweenUtils.TweenFloat(0, 1, 2f, 0, EaseType.CubicOut, GrowUpdate, PlayIdle));
		}

		//Used to "grow" the character when respawned
		private void GrowUpdate(float value) {
			CachedTransform.localScale = Vector3.one * value;
		}

		//Switch back to idle from any of the before animations
		private void PlayIdle() {
			GetComponentInChildren<SpineAnimationPlayer>().Play(0, "Idle", 1f, true);
		}

		#endregion
	}
}
