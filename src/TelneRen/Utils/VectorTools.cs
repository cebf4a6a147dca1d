/*
 * Returns a random point within radius of the origin in the XY plane, with z set to zero.
 */
using UnityEngine;

namespace TelneRen.Utils
{
    public static class VectorTools
    {
        public static Vector3 RandomXYInsideCircle(float radius)
        {
            Vector2 offset = Random.insideUnitCircle * radius;
            return new Vector3(offset.x, offset.y, 0f);
        }
    }
}
