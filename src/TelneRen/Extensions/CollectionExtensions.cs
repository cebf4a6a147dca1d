/*
 * Shuffles a list in place with Unity's random generator.
 */
using System.Collections.Generic;

namespace TelneRen.Extensions
{
    public static class CollectionExtensions
    {
        // Fisher-Yates, in place.
        public static void Shuffle<T>(this IList<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                // The integer Range leaves out its maximum, so j runs from 0 to i; lists of zero
                // or one items stay unchanged.
                int j = UnityEngine.Random.Range(0, i + 1);
                T swap = list[i];
                list[i] = list[j];
                list[j] = swap;
            }
        }
    }
}
