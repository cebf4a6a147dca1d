/*
 * Holds one emoji's id and sprite and, when clicked, hands them to the TokenEmojiSelection above
 * it; SetInfo must run before OnClicked because it is what finds that parent.
 */
using UnityEngine;

public class EmojiButton : MonoBehaviour
{
    public int id;
    public Sprite sprite;

    private TokenEmojiSelection tokenEmojiSelection;

    public void SetInfo(int newId, Sprite newSprite)
    {
        id = newId;
        sprite = newSprite;
        tokenEmojiSelection = GetComponentInParent<TokenEmojiSelection>();
    }

    public void OnClicked()
    {
        tokenEmojiSelection.HandleEmojiChosen(id, sprite);
    }
}
