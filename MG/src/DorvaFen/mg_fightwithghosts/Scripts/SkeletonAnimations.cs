/*
 * Drives track 0 of one Spine skeleton using clips resolved by an Animations object. SetAnimations
 * must be called first, because every play method reads that object. Attack returns to the looping
 * static clip afterwards, and the end clip either loops static or hides the skeleton.
 */
using System;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using Spine.Unity;
using UnityEngine;

namespace DorvaFen.mg_fightwithghosts.Scripts
{
    [Serializable]
    public class SkeletonAnimations
    {
        public SkeletonAnimation Skeleton;
        public bool IsActiveAfterEnd;
        
        private Animations _animations;

        public void SetAnimations(Animations animations)
        {
            _animations = animations;
        }

        public void SetAttackAnimation()
        {
            var trackEntry = Skeleton.AnimationState.SetAnimation(0, _animations.GetAttack, false);
            // The handler is attached only to this entry, so it fires when this attack play
            // completes and not for clips started later.
            trackEntry.Complete += (a) =>
            {
                Skeleton.AnimationState.SetAnimation(0, _animations.GetStatic, true);
            };
            // Setting this on the returned entry makes the clip start with no crossfade from
            // whatever was playing before.
            trackEntry.MixDuration = 0;
        }

        public void SetStaticAnimation()
        {
            var staticTrackEntry = Skeleton.AnimationState.SetAnimation(0, _animations.GetStatic, true);
            staticTrackEntry.MixDuration = 0;
        }

        public void SetEndAnimation()
        {
            var trackEntry = Skeleton.AnimationState.SetAnimation(0, _animations.GetEnd, false);
            trackEntry.Complete += (a) =>
            {
                if(IsActiveAfterEnd)
                    Skeleton.AnimationState.SetAnimation(0, _animations.GetStatic, true);
                else
                    this.Skeleton.gameObject.SetActive(false);
            };
            trackEntry.MixDuration = 0;
        }
    }
}
