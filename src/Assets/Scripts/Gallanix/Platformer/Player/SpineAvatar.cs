using System;
using System.Collections.Generic;
using TelneRen.SimpleJSON;
using UnityEngine;

namespace Spine.Unity
{
    // The player's customized look on its skeleton: one feature per customizable part
    // ("accesorio", "cabello", "camiseta", "pantalones", "zapato", "ajolote", "piel"), a colour and a variation each.
    public class SpineAvatar : MonoBehaviour
    {
        public SpineAvatarSkin skin = new SpineAvatarSkin();
    }

    [Serializable]
    public class SpineAvatarSkin
    {
        public List<SkinFeature> featureData = new List<SkinFeature>();

        // Reads PlayerDataManager.AvatarSerializedFeatures: {"skinFeatures":[{"x":r,"y":g,"z":b,"w":variation}, ...]}
        // (SaveStateManager writes it). Null or unreadable text keeps the current features.
        public void SetSerializedFeatures(string serializedFeatures)
        {
            JSONArray features = JSONNode.Parse(serializedFeatures)["skinFeatures"].AsArray;
            if (features == null)
            {
                return;
            }

            featureData.Clear();
            foreach (JSONNode feature in features)
            {
                featureData.Add(new SkinFeature
                {
                    color = new Color(feature["x"].AsFloat, feature["y"].AsFloat, feature["z"].AsFloat, 1f),
                    vartiationIndex = Mathf.Max(1, feature["w"].AsInt)
                });
            }
        }
    }

    [Serializable]
    public class SkinFeature
    {
        public Color color = Color.white;
        public int vartiationIndex = 1;
    }
}
