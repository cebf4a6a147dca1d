/*
 * Choosing follows one order: ChooseVariation checks the range, buys an unowned variation, moves
 * the scroll page, then SetActiveElement rewrites the saved features and re-dresses the panel's
 * avatar. Last, the panel refreshes every element's price labels. Ownership lives in
 * PlayerDataManager.ClosetItems, keyed by this element's place in the panel's list.
 */
using System;
using System.Collections.Generic;
using TelneRen.SimpleJSON;
using TelneRen.Utils;
using UnityEngine;
using UnityEngine.UI;

// One avatar feature in the closet (hair, shirt ...): its variations are the pages of its "Scroll" child.
// The chosen variation is worn by the avatar and kept, 1-based, as "w" of the feature in the player's
// serialized avatar features; a variation with a price is bought with coins the first time it is chosen.
public class AvatarElement : MonoBehaviour
{
    [Serializable]
    public class ElementVariation
    {
        public int price;
        public Text priceText;
    }

    /// <summary>
    /// 0-based position in elementVariations; saved and owned variations are stored one higher.
    /// </summary>
    public int variationIndex;

    public List<ElementVariation> elementVariations;

    private CustomizationPanel _panel;

    private CustomizationPanel Panel
    {
        get
        {
            if (_panel == null)
            {
                _panel = GetComponentInParent<CustomizationPanel>();
            }
            return _panel;
        }
    }

    /// <summary>
    /// Position in the panel's list; it picks the entry in skinFeatures and is the ClosetItems key.
    /// </summary>
    private int FeatureIndex
    {
        get { return Panel.avatarElements.IndexOf(this); }
    }

    /// <summary>
    /// There is no wrap-around: past either end, ChooseVariation ignores the call.
    /// </summary>
    public void NextVariation()
    {
        ChooseVariation(variationIndex + 1);
    }

    public void PreviousVariation()
    {
        ChooseVariation(variationIndex - 1);
    }

    public void SetActiveElement()
    {
        PlayerDataManager playerData = MonoSingleton<PlayerDataManager>.Instance;
        JSONNode features = JSONNode.Parse(playerData.AvatarSerializedFeatures);

        // With, say, 3 saved features and FeatureIndex 3, nothing is written.
        if (features == null || features["skinFeatures"].Count <= FeatureIndex)
        {
            return;
        }

        // Variation 2 is stored as w 3.
        features["skinFeatures"][FeatureIndex]["w"] = variationIndex + 1;
        playerData.AvatarSerializedFeatures = features.ToString();
        Panel.avatar.skin.SetSerializedFeatures(playerData.AvatarSerializedFeatures);
    }

    public void UpdatePrices()
    {
        for (int i = 0; i < elementVariations.Count; i++)
        {
            Text priceText = elementVariations[i].priceText;

            if (priceText != null)
            {
                priceText.text = elementVariations[i].price.ToString();
                priceText.gameObject.SetActive(!IsOwned(i));
            }
        }
    }

    private void ChooseVariation(int index)
    {
        if (index < 0 || index >= elementVariations.Count)
        {
            return;
        }

        if (!IsOwned(index))
        {
            PlayerDataManager playerData = MonoSingleton<PlayerDataManager>.Instance;

            // With 50 coins and a price of 80 nothing changes, variationIndex included.
            if (playerData.CurrencyAmount < elementVariations[index].price)
            {
                return;
            }

            playerData.CurrencyAmount -= elementVariations[index].price;

            if (!playerData.ClosetItems.ContainsKey(FeatureIndex))
            {
                playerData.ClosetItems.Add(FeatureIndex, new HashSet<int>());
            }
            // Stored 1-based, the way IsOwned looks it up.
            playerData.ClosetItems[FeatureIndex].Add(index + 1);
        }

        variationIndex = index;

        Transform scroll = transform.Find("Scroll");
        if (scroll != null)
        {
            scroll.GetComponent<ScrollSnapRect>().SetPage(index);
        }

        // Runs after variationIndex is set, so the new choice is what gets saved.
        SetActiveElement();
        // Refreshes every element, since coins and ownership may just have changed.
        Panel.UpdatePrices();
    }

    private bool IsOwned(int index)
    {
        PlayerDataManager playerData = MonoSingleton<PlayerDataManager>.Instance;

        // A price of zero or less counts as owned.
        return elementVariations[index].price <= 0
            || (playerData.ClosetItems.ContainsKey(FeatureIndex) && playerData.ClosetItems[FeatureIndex].Contains(index + 1));
    }
}
