// Stand-in for the Spine runtime (Spine): animations by name and duration, tracks that advance in time and raise their events.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Spine
{
    // An animation of the skeleton: only its name and length in seconds (nothing is drawn).
    [Serializable]
    public class Animation
    {
        [SerializeField] string name;
        [SerializeField] float duration;

        public Animation() { }

        public Animation(string name, float duration)
        {
            this.name = name;
            this.duration = duration;
        }

        public string Name => name;
        public float Duration => duration;
    }

    // The animations a SkeletonDataAsset lists.
    public class SkeletonData
    {
        readonly List<Animation> animations;

        public SkeletonData(List<Animation> animations)
        {
            this.animations = animations ?? new List<Animation>();
        }

        // The listed animation of that name, or null.
        public Animation FindAnimation(string animationName) => animations.Find(a => a != null && a.Name == animationName);
    }

    public class Skeleton
    {
        public Skeleton(SkeletonData data) { Data = data; }

        public SkeletonData Data { get; }
    }

    public delegate void TrackEntryDelegate(TrackEntry trackEntry);

    // One animation playing on a track. Start is raised on its first update, Complete each time its time passes the
    // animation's end (every loop when looping, once otherwise), End when another animation replaces it.
    public class TrackEntry
    {
        readonly AnimationState state;
        bool started, completed;

        internal TrackEntry(AnimationState state, int trackIndex, Animation animation, bool loop)
        {
            this.state = state;
            TrackIndex = trackIndex;
            Animation = animation;
            Loop = loop;
        }

        public int TrackIndex { get; }
        public Animation Animation { get; }
        public bool Loop { get; set; }
        public float TimeScale { get; set; } = 1f;
        public float TrackTime { get; set; }

        public event TrackEntryDelegate Start, Complete, End;

        bool Current => state.GetCurrent(TrackIndex) == this;

        internal void Update(float delta)
        {
            if (!started)
            {
                started = true;
                Start?.Invoke(this);
                state.Raise(AnimationState.Kind.Start, this);
                if (!Current) return;
            }
            float before = TrackTime;
            TrackTime += delta * TimeScale;
            float d = Animation.Duration;
            int completions;
            if (Loop) completions = d > 0f ? (int)Math.Floor(TrackTime / d) - (int)Math.Floor(before / d) : 1;
            else completions = !completed && TrackTime >= d ? 1 : 0;
            for (int i = 0; i < completions && Current; i++)
            {
                completed = true;
                Complete?.Invoke(this);
                state.Raise(AnimationState.Kind.Complete, this);
            }
        }

        internal void Ended()
        {
            End?.Invoke(this);
            state.Raise(AnimationState.Kind.End, this);
        }
    }

    // The tracks of a skeleton. The component that owns it calls Update with the frame's time.
    public class AnimationState
    {
        internal enum Kind { Start, Complete, End }

        readonly SkeletonData data;
        readonly List<TrackEntry> tracks = new List<TrackEntry>();

        public AnimationState(SkeletonData data)
        {
            this.data = data;
        }

        public float TimeScale { get; set; } = 1f;

        public event TrackEntryDelegate Start, Complete, End;

        // Plays the animation on the track from its start, replacing what played there.
        // A name the skeleton does not list plays as a 1 s animation, so the game goes on.
        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            var animation = data.FindAnimation(animationName) ?? new Animation(animationName, 1f);
            while (tracks.Count <= trackIndex) tracks.Add(null);
            var old = tracks[trackIndex];
            var entry = new TrackEntry(this, trackIndex, animation, loop);
            tracks[trackIndex] = entry;
            old?.Ended();
            return entry;
        }

        public TrackEntry GetCurrent(int trackIndex) => trackIndex >= 0 && trackIndex < tracks.Count ? tracks[trackIndex] : null;

        public void Update(float delta)
        {
            foreach (var entry in tracks.ToArray())
                if (entry != null && GetCurrent(entry.TrackIndex) == entry) entry.Update(delta * TimeScale);
        }

        internal void Raise(Kind kind, TrackEntry entry)
        {
            var handler = kind == Kind.Start ? Start : kind == Kind.Complete ? Complete : End;
            handler?.Invoke(entry);
        }
    }
}
