/*
 * When first enabled, the picker builds one button under buttonsRoot for each entry of
 * TokenEmojiManager's SpriteDict, and later enables reuse those buttons. HandleEmojiChosen passes
 * the chosen id and sprite to OnEmojiSelected, then deactivates the picker.
 */
using System;
using System.Collections.Generic;
using TelneRen.Utils;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Picker of the player's token emoji: one EmojiButton per token, closes on a choice
/// </summary>
public class TokenEmojiSelection : MonoBehaviour
{
    public event Action<int, Sprite> OnEmojiSelected;

    public EmojiButton emojiButtonPrefab;
    public Transform buttonsRoot;

    private bool buttonsCreated;

    private void OnEnable()
    {
        if (!buttonsCreated)
        {
            CreateEmojiButtons();
        }
    }

    private void CreateEmojiButtons()
    {
        // Set before the loop and never cleared, so re-enabling adds no duplicates, and tokens
        // added later get no button.
        buttonsCreated = true;

        foreach (KeyValuePair<int, Sprite> token in MonoSingleton<TokenEmojiManager>.Instance.SpriteDict)
        {
            EmojiButton emojiButton = Instantiate(emojiButtonPrefab, buttonsRoot);
            emojiButton.name = "Emoji " + token.Key;
            emojiButton.GetComponent<Image>().sprite = token.Value;
            emojiButton.SetInfo(token.Key, token.Value);
        }
    }

    public void HandleEmojiChosen(int id, Sprite sprite)
    {
        // Listeners run before the object is deactivated, so they still see the picker active.
        if (OnEmojiSelected != null)
        {
            OnEmojiSelected(id, sprite);
        }

        gameObject.SetActive(false);
    }
}
