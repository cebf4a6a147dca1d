using System.Collections.Generic;
using TelneRen.Utils;
using UnityEngine;

// The closet's avatar editor: one AvatarElement per avatar feature, in the order of the avatar's featureData.
// Its avatar wears the player's saved features.
public class CustomizationPanel : MonoBehaviour
{
    public Spine.Unity.SpineAvatar avatar;

    public List<AvatarElement> avatarElements;

    private void OnEnable()
    {
        // Reapplied each time the panel is enabled so the avatar shows the latest saved features.
        avatar.skin.SetSerializedFeatures(MonoSingleton<PlayerDataManager>.Instance.AvatarSerializedFeatures);
    }

    public void UpdatePrices()
    {
        for (int i = 0; i < avatarElements.Count; i++)
        {
            avatarElements[i].UpdatePrices();
        }
    }
}
