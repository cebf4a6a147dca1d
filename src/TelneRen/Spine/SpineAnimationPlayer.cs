/*
 * Finds a Spine animation-state component lazily and forwards playback and lookups to it. An
 * assigned skeletonAnimation is used as set. Otherwise Target searches this object and its
 * children, preferring SkeletonAnimation over SkeletonGraphic, and searches again once the cached
 * one is destroyed. With no skeleton found, members return null, 0 or false, or do nothing.
 */
using Spine;
using Spine.Unity;
using UnityEngine;

namespace TelneRen.Spine
{
    // Plays named animations on the Spine skeleton of this object or its children (SkeletonAnimation in the
    // scene, SkeletonGraphic on a canvas). currentAnimationTime is the current animation's time over its
    // length on track 0, so above 1 a one-shot has played through.
    public class SpineAnimationPlayer : MonoBehaviour
    {
        private SkeletonAnimation assignedAnimation;
        private IAnimationStateComponent target;

        public SkeletonAnimation skeletonAnimation
        {
            get { return assignedAnimation; }
            set
            {
                assignedAnimation = value;
                // Assigning null clears the cache, so Target searches the children again.
                target = value;
            }
        }

        public string currentAnimationName
        {
            get
            {
                TrackEntry entry = Current;
                return entry != null ? entry.Animation.Name : null;
            }
        }

        public float currentAnimationTime
        {
            get
            {
                TrackEntry entry = Current;
                // E.g. TrackTime 0.75 on a 1.5 s animation gives 0.5, and a zero-length animation
                // reports 1. TrackTime keeps growing on loops, so a looping animation also passes
                // 1.
                return entry == null ? 0f : entry.Animation.Duration > 0f ? entry.TrackTime / entry.Animation.Duration : 1f;
            }
        }

        public void Play(int track, string animationName, float timeScale = 1f, bool loop = false)
        {
            if (Target != null)
            {
                // Replaces whatever plays on that track; the time scale applies to the new entry
                // only.
                Target.AnimationState.SetAnimation(track, animationName, loop).TimeScale = timeScale;
            }
        }

        public bool HasAnimation(string animationName)
        {
            return Target != null && Target.Skeleton.Data.FindAnimation(animationName) != null;
        }

        public float GetAninmationDuration(string animationName)
        {
            global::Spine.Animation animation = Target != null ? Target.Skeleton.Data.FindAnimation(animationName) : null;
            return animation != null ? animation.Duration : 0f;
        }

        private TrackEntry Current
        {
            get { return Target != null ? Target.AnimationState.GetCurrent(0) : null; }
        }

        private IAnimationStateComponent Target
        {
            get
            {
                // Casting to UnityEngine.Object applies Unity's null check, which also catches a
                // destroyed component.
                if (target as Object == null)
                {
                    SkeletonAnimation inScene = GetComponentInChildren<SkeletonAnimation>();
                    target = inScene != null ? (IAnimationStateComponent)inScene : GetComponentInChildren<SkeletonGraphic>();
                }
                return target as Object != null ? target : null;
            }
        }
    }
}
