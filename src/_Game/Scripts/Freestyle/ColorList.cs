/*
 * Serializable holder for one list of colors, used as a nested palette.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ColorList
{
    public List<Color32> Colors;
}
