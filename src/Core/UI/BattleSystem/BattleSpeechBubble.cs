/*
 * Shows an emoji in one of two bubble layouts, a plain bubble or a phrase bubble, and hides the
 * layout that is not used. SayEmoji pops the chosen bubble in and only then attaches the emoji to
 * it. SendEmojiHiddenOpponent and ReturnEmoji move the first child of the plain holder and put it
 * back. ResetValues clears both layouts between battles.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

namespace Gallanix.BattleSystem
{
	public class BattleSpeechBubble : MonoBehaviour
	{
		public GameObject bubbleHolder;
		public GameObject emojiHolder;
		public GameObject phraseBubbleHolder;
		public GameObject phraseEmojiHolder;

		/// <summary>
		/// Destroys only the first child of each holder, matching the single emoji that SayEmoji
		/// places there.
		/// </summary>
		public void ResetValues()
		{
			if (emojiHolder.transform.childCount > 0)
			{
				Destroy(emojiHolder.transform.GetChild(0).gameObject);
			}

			bubbleHolder.SetActive(false);

			if (phraseEmojiHolder.transform.childCount > 0)
			{
				Destroy(phraseEmojiHolder.transform.GetChild(0).gameObject);
			}

			phraseBubbleHolder.SetActive(false);
		}

		public void SayEmoji(Emoji emoji, bool phrase = false)
		{
			StartCoroutine(SayEmojiCoroutine(emoji, phrase));
		}

		/// <summary>
		/// Expects an emoji already under emojiHolder at index 0; it eases with InCirc toward
		/// position over time.
		/// </summary>
		public void SendEmojiHiddenOpponent(Vector2 position, float time)
		{
			emojiHolder.transform.GetChild(0).GetComponent<RectTransform>().DOAnchorPos(new Vector3(position.x, position.y), time).SetEase(DG.Tweening.Ease.InCirc);
		}

		public void ReturnEmoji()
		{
			emojiHolder.transform.GetChild(0).GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
		}

		private IEnumerator SayEmojiCoroutine(Emoji emoji, bool phrase)
		{
			if (phrase)
			{
				bubbleHolder.SetActive(false);
				emojiHolder.SetActive(false);

				phraseEmojiHolder.SetActive(true);
				phraseBubbleHolder.SetActive(true);
				// From() makes the bubble grow from scale 0 to its set scale. The 0.75 s wait
				// matches the tween, so the emoji appears once the bubble has opened.
				phraseBubbleHolder.transform.DOScale(0, .75f).From().SetEase(DG.Tweening.Ease.OutElastic, 1.5f, .8f);
				yield return new WaitForSeconds(.75f);

				emoji.gameObject.SetActive(true);
				// After reparenting, scale and position are reset and zero offsets make the emoji
				// fill its holder's rect.
				emoji.transform.SetParent(phraseEmojiHolder.transform);
				emoji.transform.localScale = Vector3.one;
				emoji.transform.localPosition = Vector3.zero;
				emoji.GetComponent<RectTransform>().offsetMin = Vector2.zero;
				emoji.GetComponent<RectTransform>().offsetMax = Vector2.zero;
			}
			else
			{
				phraseBubbleHolder.SetActive(false);
				phraseEmojiHolder.SetActive(false);

				emojiHolder.SetActive(true);
				bubbleHolder.SetActive(true);
				bubbleHolder.transform.DOScale(0, .75f).From().SetEase(DG.Tweening.Ease.OutElastic, 1.5f, .8f);
				yield return new WaitForSeconds(.75f);

				emoji.gameObject.SetActive(true);
				emoji.transform.SetParent(emojiHolder.transform);
				emoji.transform.localScale = Vector3.one;
				emoji.transform.localPosition = Vector3.zero;
				emoji.GetComponent<RectTransform>().offsetMin = Vector2.zero;
				emoji.GetComponent<RectTransform>().offsetMax = Vector2.zero;
			}
		}
	}
}
