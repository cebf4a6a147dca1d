using System.Collections.Generic;
using NUnit.Framework;
using Spine.Unity;
using UnityEngine;
using UnityEngine.StandIn;

namespace Game.Tests.Libs
{
    public class SpineTests
    {
        [Test]
        public void SkeletonGraphicAnimationsCompleteWithTime()
        {
            EngineLoop.Reset();
            var asset = ScriptableObject.CreateInstance<SkeletonDataAsset>();
            asset.animations.Add(new Spine.Animation("Attack", 0.5f));
            var graphic = new GameObject("Monster", typeof(RectTransform)).AddComponent<SkeletonGraphic>();
            graphic.skeletonDataAsset = asset;
            var completed = new List<string>();
            graphic.AnimationState.Complete += entry => completed.Add(entry.Animation.Name);

            graphic.AnimationState.SetAnimation(0, "Attack", false);
            EngineLoop.Run(0.4f);
            Assert.That(completed, Is.Empty);
            EngineLoop.Run(0.2f);
            Assert.That(completed, Is.EqualTo(new[] { "Attack" }));

            var idle = graphic.AnimationState.SetAnimation(0, "Idle", true);
            Assert.That(graphic.Skeleton.Data.FindAnimation("Idle"), Is.Null);
            Assert.That(idle.Animation.Duration, Is.EqualTo(1f), "an unlisted animation lasts 1 s");
            EngineLoop.Run(2.05f);
            Assert.That(completed, Is.EqualTo(new[] { "Attack", "Idle", "Idle" }));
        }
    }
}
