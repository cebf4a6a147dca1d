/*
 * Battle-side player character that overrides Character's crying status with visuals. Entering the
 * status loops the "Deathg" Spine animation, tweens the skeleton color to cyan over two seconds,
 * and records the status with its remaining turns. Removing it restores the normal status, the
 * looping idle animation and a white tint.
 */
using UnityEngine;
using TelneRen.Spine;
using Spine.Unity;
using DG.Tweening;

namespace Gallanix.BattleSystem
{
    public class Player : Character
    {
        public SkeletonGraphic skeletonGraphic;
        public SpineAnimationPlayer animationPlayer;

        public AudioClip attackSFX;
        public AudioClip evadeSFX;
        public AudioClip earnPointSFX;
        public AudioClip winBattleSFX;
        public AudioClip winFrizesSFX;
        public AudioClip crySFX;

        protected void Awake()
        {
            base.Awake();
        }

        protected override void ApplyCryingStatus(int turns)
        {
            animationPlayer.Play(0, "Deathg", 1f, true);
            skeletonGraphic.DOColor(Color.cyan, 2f);

            currentStatus = Status.CRYING;
            currentStatusRemainingTurns = turns;
        }

        protected override void RemoveCryingStatus()
        {
            currentStatus = Status.NORMAL;
            animationPlayer.Play(0, "Idle", 1f, true);

            skeletonGraphic.DOColor(Color.white, 2f);
        }
    }
}
