/*
 * Marks a level section with an entry point and an id that defaults to -1.
 */
using UnityEngine;


    public class LevelChunk : MonoBehaviour
    {
        public Transform entrance;

        public int levelChunkId = -1;
    }
