/*
 * Keeps two lists. Allowed holds the values still in play, and pending holds the values not yet
 * handed out in the current round. NextValue refills pending from allowed once it empties, then
 * draws and removes a random entry.
 */
using System.Collections.Generic;

namespace TelneRen.Utils
{
    // Hands out each of 0..length-1 once in random order, then reshuffles. Removed values never come back;
    // with none left NextValue is -1.
    public class UniqueRandomSequence
    {
        private readonly List<int> allowed = new List<int>();
        private readonly List<int> pending = new List<int>();

        public UniqueRandomSequence(int length)
        {
            for (int i = 0; i < length; i++)
            {
                allowed.Add(i);
            }
        }

        public int NextValue
        {
            get
            {
                if (pending.Count == 0)
                {
                    if (allowed.Count == 0)
                    {
                        return -1;
                    }
                    // The refill copies allowed. With length 3, the first three draws give 0, 1
                    // and 2 in some order, and the next three give them again.
                    pending.AddRange(allowed);
                }
                // Unity's integer Range excludes its maximum, so the index always falls inside
                // pending.
                int index = UnityEngine.Random.Range(0, pending.Count);
                int value = pending[index];
                pending.RemoveAt(index);
                return value;
            }
        }

        public void RemoveElement(int value)
        {
            // Removing the value from pending as well keeps it from being drawn later in the
            // current round.
            allowed.Remove(value);
            pending.Remove(value);
        }
    }
}
