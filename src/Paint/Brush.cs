/*
 * Asset holding a brush texture and a separation value limited to 0–3 in the Inspector.
 */
using UnityEngine;

public class Brush : ScriptableObject
{
    public Texture2D BrushTexture;

    [Range(0f, 3f)]
    public float Separation;
}
