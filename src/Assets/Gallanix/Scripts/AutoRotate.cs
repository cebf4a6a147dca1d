/*
 * Spins this object's RectTransform around its Z axis at speed degrees per second.
 */
using UnityEngine;

using TelneRen.Utils;

public class AutoRotate : OptimizedGameObject
{
    public float speed;
    private float angle;

    private void Update()
    {
        this.CachedRectTransform.Rotate(0f, 0f, speed * Time.deltaTime);
    }
}
