// Stand-in for the Spine runtime (Spine.Unity): the skeleton asset and the two components that play it, in a scene or on a UI canvas.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Spine.Unity
{
    // The skeleton's data: in this stand-in, the animations it has (name, seconds), set by the scene and prefab
    // builders or read from the asset's JSON.
    public class SkeletonDataAsset : ScriptableObject
    {
        public List<Animation> animations = new List<Animation>();
    }

    // Either skeleton component, for code that drives whichever one a character has.
    public interface IAnimationStateComponent
    {
        AnimationState AnimationState { get; }
        Skeleton Skeleton { get; }
    }

    // A skeleton in the scene; its animations advance with the frame's time while it is active.
    public class SkeletonAnimation : MonoBehaviour, IAnimationStateComponent
    {
        public SkeletonDataAsset skeletonDataAsset;
        Skeleton skeleton;
        AnimationState state;

        public Skeleton Skeleton => skeleton ?? (skeleton = new Skeleton(new SkeletonData(skeletonDataAsset?.animations)));
        public AnimationState AnimationState => state ?? (state = new AnimationState(Skeleton.Data));

        void Update() => AnimationState.Update(Time.deltaTime);
    }

    // A skeleton drawn on a UI canvas (a Graphic: color, DOColor); its animations advance like SkeletonAnimation's.
    public class SkeletonGraphic : MaskableGraphic, IAnimationStateComponent
    {
        public SkeletonDataAsset skeletonDataAsset;
        Skeleton skeleton;
        AnimationState state;

        public Skeleton Skeleton => skeleton ?? (skeleton = new Skeleton(new SkeletonData(skeletonDataAsset?.animations)));
        public AnimationState AnimationState => state ?? (state = new AnimationState(Skeleton.Data));

        void Update() => AnimationState.Update(Time.deltaTime);
    }
}
