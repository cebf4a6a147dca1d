// Stand-in for the Unity engine (UnityEngine): hooks through which the player stand-in shows objects and drives input.
using System;
using System.Collections.Generic;

namespace UnityEngine.StandIn
{
    public static partial class PlayerHooks
    {
        // Each returns extra text for a GameObject's line in `show` (a text, an input's text, a toggle ...) or null.
        public static readonly List<Func<GameObject, string>> Describers = new List<Func<GameObject, string>>();

        // Verbs `click`, `type`, `choose`, `drag`: handler(target, arguments after NAME) returns the reply line.
        public static readonly Dictionary<string, Func<GameObject, string[], string>> Commands = new Dictionary<string, Func<GameObject, string[], string>>();

        // True for an object the player cannot see with its subtree (a faded-out CanvasGroup, a disabled Canvas).
        public static Func<GameObject, bool> Hidden = g => false;

        static PlayerHooks()
        {
            RegisterUI();
            Describers.Add(g => g.GetComponent<AudioSource>() is AudioSource a && a.enabled && a.isPlaying && a.clip != null ? $"[playing {a.clip.name}]" : null);
        }
        static partial void RegisterUI();
    }
}
