using System.Collections.Generic;
using UnityEngine;

// The closet's avatar editor: one AvatarElement per avatar feature, in the order of the avatar's featureData.
public class CustomizationPanel : MonoBehaviour
{
    public Spine.Unity.SpineAvatar avatar;

    public List<AvatarElement> avatarElements;

    public void UpdatePrices()
    {
        for (int i = 0; i < avatarElements.Count; i++)
        {
            avatarElements[i].UpdatePrices();
        }
    }
}
