/*
 * Registry step for choosing an emoji token. A default id and sprite come from
 * `TokenEmojiManager`, and any pick from `TokenEmojiSelection` replaces them. `GetEmojiID` returns
 * the final id.
 */
using System.Linq;
using TelneRen.Utils;
using UnityEngine;
using UnityEngine.UI;

public class RegistryEmojiStep : MonoBehaviour
{
    [SerializeField] private TokenEmojiSelection _tokenEmojiSelection;
    [SerializeField] private Image _emojiTokenImage;
    [SerializeField] private GameObject _lastRegistryStep;
    [SerializeField] private GameObject _nextRegistryStep;

    private int _emojiTokenId;

    private void Start()
    {
        // The default is the first key in the dictionary's enumeration; `ElementAt(0)` throws if
        // `SpriteDict` is empty.
        _emojiTokenId = MonoSingleton<TokenEmojiManager>.Instance.SpriteDict.Keys.ElementAt(0);
        _emojiTokenImage.sprite = MonoSingleton<TokenEmojiManager>.Instance.SpriteDict[_emojiTokenId];
    }

    private void OnEnable()
    {
        _tokenEmojiSelection.OnEmojiSelected += HandleEmojiTokenSelection;
    }

    private void OnDisable()
    {
        _tokenEmojiSelection.OnEmojiSelected -= HandleEmojiTokenSelection;
    }


    public void ResetStep()
    {
        // Only hides the picker; `_emojiTokenId` and the shown sprite keep their last values.
        _tokenEmojiSelection.gameObject.SetActive(false);
    }

    public void ShowTokenEmojiSelection()
    {
        _tokenEmojiSelection.gameObject.SetActive(true);
    }

    /// <summary>
    /// Called through `OnEmojiSelected` only while this step is enabled.
    /// </summary>
    public void HandleEmojiTokenSelection(int emojiId, Sprite emojiSprite)
    {
        _emojiTokenId = emojiId;
        _emojiTokenImage.sprite = emojiSprite;
    }

    public int GetEmojiID()
    {
        return _emojiTokenId;
    }

    public void LastRegistryStep()
    {
        _lastRegistryStep.SetActive(true);
        gameObject.SetActive(false);
    }

    public void NextRegistryStep()
    {
        _nextRegistryStep.SetActive(true);
        gameObject.SetActive(false);
    }
}
