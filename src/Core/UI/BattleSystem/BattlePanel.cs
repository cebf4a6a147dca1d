/*
 * Runs the battle screen's visuals, tying the battle logic to the enemy's spine character, the
 * witness friend, the player's animations, the speech bubbles, the cage and the end-of-battle
 * panels. StartBattle first calls ResetValues and then builds the enemy from its MonsterData.
 * BattleIntroAnimationCoroutine slides both sides in, and the Play*Animation methods then drive
 * the characters during the fight. Each character keeps one handle to its running animation
 * coroutine, so a new request cancels the pending return to Idle. The win, loss and run-away
 * methods hand off to their panels. Loading a scene also runs ResetValues, so no enemy or panel
 * state carries over.
 */
using System.Collections;
using Gallanix.PlatformSystem;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using TelneRen.Audio;
using TelneRen.Pooling;
using TelneRen.Spine;
using TelneRen.Utils;
using UnityEngine.UI;

namespace Gallanix.BattleSystem
{
	public class BattlePanel : OptimizedGameObject
	{
		public BattleManager battleManager;

		public GameObject emojiObject;
		public BattleCharacterInfo playerCharacterInfo;
		public BattleCharacterInfo enemyCharacterInfo;

		public BattleSpeechBubble playerSpeechBubble;
		public BattleSpeechBubble enemySpeechBubble;
		public EmojiSelectionArea emojiSelectionArea;
		public BattleWonPanel battleWonPanel;
		public BattleLostPanel battleLostPanel;
		public RanAwayPanel ranAwayPanel;
		public BattleEnd battleEnd;

		public Image comicImage;

		[Header("Player")]
		public GameObject playerArea;
		public SpineAnimationPlayer playerSpineAnimator;

		[Header("Friend")]
		public GameObject friendSpineHolder;
		public SpineAnimationPlayer friendSpineAnimator;

		[Header("Loty")]
		public GameObject lotySpineHolder;
		public SpineAnimationPlayer lotySpineAnimator;

		[Header("Enemy")]
		public GameObject enemyArea;
		public Image enemySprite;
		public GameObject enemySpineHolder;

		[Header("Chicken Cage")]
		public Image cageBack;
		public Image cageFront;

		[Header("Backgrounds")]
		public Image background;
		public Image playerBase;
		public Image enemyBase;

		[Header("SFX")]
		public AudioClip cageFallsSFX;

		/// <summary>
		/// Resting anchored positions read in Awake; the intro tween always returns the areas to
		/// these, even if they were moved away.
		/// </summary>
		private Vector2 playerAreaPos;
		private Vector2 enemyAreaPos;

		/// <summary>
		/// Handle for each character's running play-then-Idle coroutine, so a new request can stop
		/// the old one before it snaps back to Idle.
		/// </summary>
		private PooledObject currentSpineAnimator;
		private SpineAnimationPlayer currentAnimationPlayer;

		private MojiMixPanel _mojiMixPanel;
		private Coroutine playEnemyAnimation;
		private Coroutine playPlayerAnimation;
		private Coroutine playFriendAnimation;
		/// <summary>
		/// Set only in StartBattle for WITNESS monsters, to the friend or Loty animator;
		/// PlayFriendAnimation does nothing while it is null.
		/// </summary>
		private SpineAnimationPlayer witnessSpineAnimationPayer;

		/// <summary>
		/// Sprites saved in Awake, before OverrideBackground can replace them.
		/// </summary>
		Sprite originalBackground;
		Sprite originalPlayerBase;
		Sprite originalEnemyBase;

		private void Awake()
		{
			playerAreaPos = playerArea.GetComponent<RectTransform>().anchoredPosition;
			enemyAreaPos = enemyArea.GetComponent<RectTransform>().anchoredPosition;

			originalBackground = background.sprite;
			originalPlayerBase = playerBase.sprite;
			originalEnemyBase = enemyBase.sprite;
		}

		void OnEnable()
		{
			// Looked up again each time the panel is enabled. If none exists, the emoji area is
			// not refreshed when that panel starts hiding.
			_mojiMixPanel = FindObjectOfType<MojiMixPanel>();
			if (_mojiMixPanel != null)
			{
				_mojiMixPanel.OnHideStarted += UpdateEmojiSelectionArea;
			}

			SceneManager.sceneLoaded += HandleLevelLoaded;
		}

		void OnDisable()
		{
			if (_mojiMixPanel != null)
			{
				_mojiMixPanel.OnHideStarted -= UpdateEmojiSelectionArea;
			}

			SceneManager.sceneLoaded -= HandleLevelLoaded; // Unsubscribe
		}

		/// <summary>
		/// Clears the last battle first, then shows the enemy. With a uiSpinePlayerName, the prefab
		/// is loaded from Resources and placed under enemySpineHolder with zero position and unit
		/// scale, and it plays a looping Idle. Without one, the static enemySprite is shown and
		/// currentAnimationPlayer stays null, so enemy animations are skipped.
		/// </summary>
		public void StartBattle(MonsterData monster)
		{
			ResetValues();

			enemyCharacterInfo.SetCharacterName(monster.GetName());
			if (!string.IsNullOrEmpty(monster.uiSpinePlayerName))
			{
				enemySprite.gameObject.SetActive(false);

				GameObject characterPrefab = Resources.Load<GameObject>("Prefabs/Characters/" + monster.uiSpinePlayerName);

				GameObject characterInstance = Instantiate<GameObject>(characterPrefab, Vector3.zero, Quaternion.identity, enemySpineHolder.transform);
				characterInstance.transform.localPosition = Vector3.zero;
				characterInstance.transform.localScale = Vector3.one;

				// Only WITNESS monsters show a side character. "Amigo" selects the friend animator
				// and "Loty" selects the Loty animator. Any other friend name leaves both holders
				// as they were.
				if (monster.type == MonsterData.MonsterType.WITNESS)
				{
					if (monster.uiSpineFriendName == "Amigo")
					{
						friendSpineHolder.SetActive(true);

						lotySpineHolder.SetActive(false);

						witnessSpineAnimationPayer = friendSpineAnimator;
					}
					else if (monster.uiSpineFriendName == "Loty")
					{
						friendSpineHolder.SetActive(false);

						lotySpineHolder.SetActive(true);

						witnessSpineAnimationPayer = lotySpineAnimator;
					}
				}
				else
				{
					friendSpineHolder.SetActive(false);

					lotySpineHolder.SetActive(false);
				}

				currentAnimationPlayer = characterInstance.GetComponent<SpineAnimationPlayer>();
				currentAnimationPlayer.Play(0, "Idle", 1, true);
			}
			else
			{
				enemySprite.gameObject.SetActive(true);
			}

			comicImage.sprite = monster.comic;
		}

		/// <summary>
		/// Hides both info panels for the 3 s slide. The enemy starts 450 units right of where it
		/// is and the player 450 units left, and each eases back to its stored x.
		/// </summary>
		public IEnumerator BattleIntroAnimationCoroutine()
		{
			playerCharacterInfo.gameObject.SetActive(false);
			enemyCharacterInfo.gameObject.SetActive(false);

			RectTransform areaRect = enemyArea.GetComponent<RectTransform>();
			areaRect.anchoredPosition = new Vector2(areaRect.anchoredPosition.x + 450, areaRect.anchoredPosition.y);
			areaRect.DOAnchorPosX(enemyAreaPos.x, 3f).SetEase(DG.Tweening.Ease.OutSine);

			areaRect = playerArea.GetComponent<RectTransform>();
			areaRect.anchoredPosition = new Vector2(areaRect.anchoredPosition.x - 450, areaRect.anchoredPosition.y);
			areaRect.DOAnchorPosX(playerAreaPos.x, 3f).SetEase(DG.Tweening.Ease.OutSine);

			yield return new WaitForSeconds(3f);

			playerCharacterInfo.gameObject.SetActive(true);
			enemyCharacterInfo.gameObject.SetActive(true);
		}

		/// <summary>
		/// The emoji starts inactive; the speech bubble turns it on only after its pop-in tween.
		/// For the enemy, the data must be EnemyProductData, and its phrase field picks the phrase
		/// bubble layout.
		/// </summary>
		public void SayEmoji(bool player, ProductData emojiData)
		{
			Emoji emoji = EmojiManager.CreateEmojiFromProductData(emojiData);
			emoji.gameObject.SetActive(false);

			if (player)
			{
				playerSpeechBubble.SayEmoji(emoji);
			}
			else
			{
				enemySpeechBubble.SayEmoji(emoji, ((EnemyProductData)emojiData).phrase);
			}
		}

		private void RemoveCage()
		{
			cageFront.gameObject.SetActive(false);
			cageBack.gameObject.SetActive(false);
		}

		/// <summary>
		/// Both cage halves start at (0, 500) and bounce down to y 90 over cageDropTime.
		/// </summary>
		private void DropCage(float cageDropTime)
		{
			cageFront.gameObject.SetActive(true);
			cageBack.gameObject.SetActive(true);

			//Front
			cageFront.rectTransform.anchoredPosition = new Vector2(0, 500);
			cageFront.rectTransform.DOAnchorPosY(90f, cageDropTime).SetEase(DG.Tweening.Ease.OutBounce);

			//Back
			cageBack.rectTransform.anchoredPosition = new Vector2(0, 500);
			cageBack.rectTransform.DOAnchorPosY(90f, cageDropTime).SetEase(DG.Tweening.Ease.OutBounce);
		}

		public void StartBattleWon(MonsterData monsterData)
		{
			StartCoroutine(BattleWonCoroutine(monsterData));
		}

		/// <summary>
		/// GALLANIX_STARTS (unless the battle manager ignores it) and GOOD monsters only wait 0.5
		/// s. Other monsters get the cage drop and its sound, with a 2 s wait that covers the 1.5 s
		/// bounce. After that, the won panel's coroutine runs.
		/// </summary>
		IEnumerator BattleWonCoroutine(MonsterData monsterData)
		{
			if (monsterData.type == MonsterData.MonsterType.GALLANIX_STARTS &&
				!battleManager.ignoreGallanixStarts)
			{
				yield return new WaitForSeconds(0.5f);
			}
			else
			{
				if (monsterData.type == MonsterData.MonsterType.GOOD)
				{
					yield return new WaitForSeconds(0.5f);
				}
				else
				{
					DropCage(1.5f);
					CachedAudioSource.Play(cageFallsSFX, 1f, false);
					yield return new WaitForSeconds(2f);
				}
			}

			yield return battleWonPanel.BattleWonCoroutine(monsterData);
		}

		public void StartBattleLost()
		{
			StartCoroutine(battleLostPanel.ShowBattleLostCoroutine());
		}

		public void StartPlayerRanAway()
		{
			StartCoroutine(ranAwayPanel.ShowPlayerRanAwayCoroutine());
		}

		public void StartEnemyRanAway(PlataformerEnemySpawner refSpawner)
		{
			StartCoroutine(ranAwayPanel.ShowEnemyRanAwayCoroutine(refSpawner));
		}

		/// <summary>
		/// Returns at once when no spine enemy exists.
		/// </summary>
		public void PlayEnemyAnimation(string animationName, bool returnToIdle = true, bool loop = false)
		{
			if (currentAnimationPlayer == null)
			{
				return;
			}

			// A missing name falls back to a known alternative. For example, "Damage" becomes
			// "Hit", and "Grow" becomes "Celebrate" if that exists, otherwise "Win". Names with no
			// listed fallback are passed on unchanged.
			if (!currentAnimationPlayer.HasAnimation(animationName))
			{
				if (animationName == "Damage")
				{
					animationName = "Hit";
				}
				else if (animationName == "Death")
				{
					animationName = "Die";
				}
				else if (animationName == "Error")
				{
					animationName = "Doubt";
				}
				else if (animationName == "Grow")
				{
					if (currentAnimationPlayer.HasAnimation("Celebrate"))
					{
						animationName = "Celebrate";
					}
					else
					{
						animationName = "Win";
					}
				}
				else if (animationName == "Celebrate")
				{
					if (currentAnimationPlayer.HasAnimation("Grow"))
					{
						animationName = "Grow";
					}
					else
					{
						animationName = "Win";
					}
				}
			}

			var monsterData = battleManager.enemy.monsterData;

			// A WITNESS's friend reacts with its own animation, matched on the name after
			// fallback. Attack and hit return the friend to Idle; the other reactions loop.
			if (monsterData.type == MonsterData.MonsterType.WITNESS)
			{
				if (animationName == "Idle")
				{
					PlayFriendAnimation(monsterData.friendIdleAnimationName, false, true);
				}
				else if (animationName == "Attack")
				{
					PlayFriendAnimation(monsterData.friendAttackAnimationName, true);
				}
				else if (animationName == "Damage" || animationName == "Hit")
				{
					PlayFriendAnimation(monsterData.friendHitAnimationName, true);
				}
				else if (animationName == "Grow" || animationName == "Celebrate" || animationName == "Win")
				{
					PlayFriendAnimation(monsterData.friendCelebrateAnimationName, false, true);
				}
				else if (animationName == "Error" || animationName == "Doubt")
				{
					PlayFriendAnimation(monsterData.friendDoubtAnimationName, false, true);
				}
				else if (animationName == "Death" || animationName == "Die")
				{
					PlayFriendAnimation(monsterData.friendFallAnimationName, false, true);
				}
			}

			if (playEnemyAnimation != null)
			{
				StopCoroutine(playEnemyAnimation);
			}

			playEnemyAnimation = StartCoroutine(PlayEnemyAnimationCoroutine(animationName, returnToIdle, loop));
		}

		/// <summary>
		/// With returnToIdle, waits the animation's duration and then loops Idle. Without it, the
		/// animation simply keeps playing, looping or holding as set by loop.
		/// </summary>
		private IEnumerator PlayEnemyAnimationCoroutine(string animationName, bool returnToIdle, bool loop)
		{
			currentAnimationPlayer.Play(0, animationName, 1, loop);
			if(returnToIdle)
			{
				yield return new WaitForSeconds(currentAnimationPlayer.GetAninmationDuration(animationName));
				currentAnimationPlayer.Play(0, "Idle", 1, true);
			}
		}

		public void PlayFriendAnimation(string animationName, bool returnToIdle = true, bool loop = false)
		{
			if (witnessSpineAnimationPayer == null)
			{
				return;
			}

			// A missing animation is only logged; the play request still goes ahead.
			if (!witnessSpineAnimationPayer.HasAnimation(animationName))
			{
				Debug.LogError("Missing Animation: " + animationName);
			}

			if (playFriendAnimation != null)
			{
				StopCoroutine(playFriendAnimation);
			}

			playFriendAnimation = StartCoroutine(PlayFriendAnimationCoroutine(animationName, returnToIdle, loop));
		}

		private IEnumerator PlayFriendAnimationCoroutine(string animationName, bool returnToIdle, bool loop)
		{
			witnessSpineAnimationPayer.Play(0, animationName, 1, loop);
			if (returnToIdle)
			{
				yield return new WaitForSeconds(witnessSpineAnimationPayer.GetAninmationDuration(animationName));
				witnessSpineAnimationPayer.Play(0, "Idle", 1, true);
			}
		}

		public void PlayPlayerAnimation(string animationName, bool returnToIdle = true, bool loop = false)
		{
			// "Death" is renamed to "Deathg" before anything else, so the player's spine plays
			// that name.
			if (animationName == "Death")
			{
				animationName = "Deathg";
			}

			if (playerSpineAnimator == null)
			{
				return;
			}

			if (playPlayerAnimation != null)
			{
				StopCoroutine(playPlayerAnimation);
			}

			playPlayerAnimation = StartCoroutine(PlayPlayerAnimationCoroutine(animationName, returnToIdle, loop));
		}

		private IEnumerator PlayPlayerAnimationCoroutine(string animationName, bool returnToIdle, bool loop)
		{
			playerSpineAnimator.Play(0, animationName, 1, loop);
			if(returnToIdle)
			{
				yield return new WaitForSeconds(playerSpineAnimator.GetAninmationDuration(animationName));
				playerSpineAnimator.Play(0, "Idle", 1, true);
			}
		}

		/// <summary>
		/// Stops every coroutine this panel started, including pending returns to Idle. Enemy
		/// children are destroyed from the last index down. currentAnimationPlayer is cleared only
		/// if some child existed. Also restores the player info values, clears both bubbles and the
		/// emoji area, removes the cage and turns off all end panels.
		/// </summary>
		public void ResetValues()
		{
			StopAllCoroutines();

			if (enemySpineHolder.transform.childCount > 0)
			{
				for (int i = enemySpineHolder.transform.childCount - 1; i >= 0; i--)
				{
					Destroy(enemySpineHolder.transform.GetChild(i).gameObject);
				}

				currentAnimationPlayer = null;
			}

			enemySprite.gameObject.SetActive(true);

			playerCharacterInfo.SetValues("Gallanix", 0);
			enemyCharacterInfo.SetCharacterPower(0);

			playerSpeechBubble.ResetValues();
			enemySpeechBubble.ResetValues();

			emojiSelectionArea.Clear();

			battleEnd.Hide();

			RemoveCage();

			battleWonPanel.TurnOff();
			battleLostPanel.TurnOff();
			ranAwayPanel.TurnOff();
		}

		/// <summary>
		/// Null arguments keep the current sprite, so any subset of the three can be swapped.
		/// </summary>
		public void OverrideBackground(Sprite background = null, Sprite playerBase = null, Sprite enemyBase = null)
		{
			if (background != null)
			{
				this.background.sprite = background;
			}

			if (playerBase != null)
			{
				this.playerBase.sprite = playerBase;
			}

			if (enemyBase != null)
			{
				this.enemyBase.sprite = enemyBase;
			}
		}

		public void RevertBackground()
		{
			Debug.Log("REVISAR por que se comento esto");
		}

		private void UpdateEmojiSelectionArea()
		{
			emojiSelectionArea.UpdateEmojiDisplay(PlayerDataManager.Instance.Products);
		}

		private void HandleLevelLoaded(Scene scene, LoadSceneMode loadMode)
		{
			ResetValues();
		}

	}
}
