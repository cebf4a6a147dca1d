/*
 * PlayAudioClip takes the first idle source or adds a new AudioSource component to this object. It
 * then resets the mixer output, applies the options and copies mute. Last, it starts the clip
 * without looping. Sources are never removed, so the pool grows to the largest number of sounds
 * that have played at once.
 */
using System;
using System.Collections.Generic;
using TelneRen.Utils;
using UnityEngine;
using UnityEngine.Audio;

namespace TelneRen.Audio
{
    // Plays one-shot sounds on audio sources kept on this object, reusing the idle ones.
    public class AudioManager : MonoSingleton<AudioManager>
    {
        /// <summary>
        /// Wraps one source setting as an action. The constructor is private, so options come from
        /// factories such as Output.
        /// </summary>
        public class AudioSourceOption
        {
            private readonly Action<AudioSource> apply;

            private AudioSourceOption(Action<AudioSource> apply)
            {
                this.apply = apply;
            }

            public static AudioSourceOption Output(AudioMixerGroup group)
            {
                return new AudioSourceOption(source => source.outputAudioMixerGroup = group);
            }

            internal void Apply(AudioSource source)
            {
                apply(source);
            }
        }

        public bool mute;

        private readonly List<AudioSource> sources = new List<AudioSource>();

        public AudioSource PlayAudioClip(AudioClip clip, params AudioSourceOption[] options)
        {
            // Destroyed sources are skipped. A paused source is not playing, so it also counts as
            // idle and gets reused.
            AudioSource source = sources.Find(s => s != null && !s.isPlaying);
            if (source == null)
            {
                source = gameObject.AddComponent<AudioSource>();
                sources.Add(source);
            }
            // Reset before the options, so a mixer group from an earlier play does not carry over.
            source.outputAudioMixerGroup = null;
            foreach (AudioSourceOption option in options)
            {
                option.Apply(source);
            }
            // mute is read at play time; changing it later leaves sounds already playing
            // unaffected.
            source.mute = mute;
            source.clip = clip;
            source.loop = false;
            source.Play();
            // Once the clip ends, the returned source can be taken for another sound.
            return source;
        }
    }
}
