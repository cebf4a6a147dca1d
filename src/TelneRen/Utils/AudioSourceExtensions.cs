/*
 * Lets one call set an AudioSource's clip, volume and loop flag and start it, replacing whatever
 * clip it held before.
 */
using UnityEngine;

namespace TelneRen.Utils
{
    public static class AudioSourceExtensions
    {
        public static void Play(this AudioSource source, AudioClip clip, float volume = 1f, bool loop = false)
        {
            source.clip = clip;
            source.volume = volume;
            source.loop = loop;
            source.Play();
        }
    }
}
