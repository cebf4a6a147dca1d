/*
 * Holds a cached reference to an Image for other components to use.
 */
using UnityEngine;
using UnityEngine.UI;

public class DrawingCanvas : MonoBehaviour
{
    //Cached references
    public Image image;
}
