/*
 * Wraps playing, queuing and posing Spine animations on track 0. Each entry point first resolves
 * the animation-state component and then the named animation, and returns false after an error log
 * when either step fails. The two sampling methods pose the skeleton instantly at a chosen point
 * of an animation instead of waiting for playback. The lipsync coroutine pairs a voice clip with a
 * talking animation, followed by a static one.
 */
using Spine;
using Spine.Unity;
using System.Collections;
using UnityEngine;

namespace Utilities
{
    public static class SpineUtils
    {
        public static bool SampleAnimationAtStartEnd(ISkeletonAnimation skeletonAnimation, string animationName, bool isLooped = false, GameObject caller = null)
        {
            if (!skeletonAnimation.TryGetAnimationState(out IAnimationStateComponent animationState, caller)) { return false; }
            if (!animationState.TryFindAnimation(animationName, out Spine.Animation animation, caller)) { return false; }

            // Clearing first drops any current or queued entry, so the new entry is applied alone
            // with no mix from the previous one.
            animationState.AnimationState.ClearTrack(0);
            TrackEntry trackEntry = animationState.AnimationState.SetAnimation(0, animation, isLooped);
            // Looped animations are posed at their first frame and others at their last; a
            // 2-second non-looping clip gets TrackTime 2 by default.
            trackEntry.TrackTime = isLooped ? trackEntry.AnimationStart : trackEntry.AnimationEnd;
            // Resetting to the setup pose first makes anything the animation does not key fall
            // back to setup values instead of keeping leftovers. Apply then writes the pose at
            // once, without waiting for the next update.
            skeletonAnimation.Skeleton.SetToSetupPose();
            animationState.AnimationState.Apply(skeletonAnimation.Skeleton);

            return true;
        }

        public static bool SampleAnimationAtEnd(ISkeletonAnimation skeletonAnimation, string animationName, bool isLooped = false, GameObject caller = null)
        {
            if (!skeletonAnimation.TryGetAnimationState(out IAnimationStateComponent animationState, caller)) { return false; }
            if (!animationState.TryFindAnimation(animationName, out Spine.Animation animation, caller)) { return false; }

            animationState.AnimationState.ClearTrack(0);
            TrackEntry trackEntry = animationState.AnimationState.SetAnimation(0, animation, isLooped);
            // Unlike the method above, this one always samples the last frame, even when isLooped
            // is true.
            trackEntry.TrackTime = trackEntry.AnimationEnd;
            skeletonAnimation.Skeleton.SetToSetupPose();
            animationState.AnimationState.Apply(skeletonAnimation.Skeleton);

            return true;
        }

        public static bool TryPlayAnimation(this ISkeletonAnimation skeletonAnimation, string animationName, out TrackEntry trackEntry, bool isLooped = false, GameObject caller = null)
        {
            trackEntry = null;

            if (!skeletonAnimation.TryGetAnimationState(out IAnimationStateComponent animationState, caller)) { return false; }
            if (!animationState.TryFindAnimation(animationName, out Spine.Animation animation, caller)) { return false; }

            // SetAnimation replaces whatever is playing on track 0. TryAddAnimation instead queues
            // after the current entry with the given delay.
            trackEntry = animationState.AnimationState.SetAnimation(0, animation, isLooped);
            return true;
        }

        public static bool TryAddAnimation(this ISkeletonAnimation skeletonAnimation, string animationName, out TrackEntry trackEntry, bool isLooped = false, float delay = 0f, GameObject caller = null)
        {
            trackEntry = null;

            if (!skeletonAnimation.TryGetAnimationState(out IAnimationStateComponent animationState, caller)) { return false; }
            if (!animationState.TryFindAnimation(animationName, out Spine.Animation animation, caller)) { return false; }

            trackEntry = animationState.AnimationState.AddAnimation(0,animation,isLooped,delay);
            return true;
        }

        public static bool TryGetAnimationState(this ISkeletonAnimation skeletonAnimation, out IAnimationStateComponent animationState, GameObject caller = null)
        {
            animationState = null;

            if (skeletonAnimation == null) { Log.Error(Log.LogType.All, "SkeletonAnimation component is not assigned!", caller); return false; }

            // The as cast yields null when the component does not implement
            // IAnimationStateComponent, yet true is still returned. FindAnimation catches the
            // null: it logs and returns null, so TryFindAnimation reports false.
            animationState = skeletonAnimation as IAnimationStateComponent;
            return true;
        }

        public static Spine.Animation FindAnimation(this IAnimationStateComponent animationState, string animationName, GameObject caller = null)
        {
            if(animationState == null) { Log.Error(Log.LogType.All, "SkeletonAnimation component is not assigned!", caller); return null; }

            var animation = animationState.AnimationState.Data.SkeletonData.FindAnimation(animationName);
            if (animation == null) { Log.Error(Log.LogType.All, "Requested animation not found! " + animationName, caller); }

            return animation;
        }

        public static bool TryFindAnimation(this IAnimationStateComponent animationState, string animationName, out Spine.Animation animation, GameObject caller = null)
        {
            animation = animationState.FindAnimation(animationName, caller);
            return animation != null;
        }

        public static IEnumerator PlayLipsyncRoutine(ISkeletonAnimation skeletonAnimation, string animationName, string staticName, AudioClip setVoice)
        {
            AudioSystem audioSystem = StaticInstance<AudioSystem>.Instance;
            // Earlier voices are stopped before the new clip starts so that they do not overlap.
            audioSystem.StopAllVoices(false);
            audioSystem.PlayVoice(setVoice,true);

            if (!skeletonAnimation.TryPlayAnimation(animationName, out var animEntry)) { yield break; }
            // The wait lasts the animation's own duration in scaled time, not the voice clip's
            // length. If the first animation is missing, the routine ends without playing the
            // static one.
            yield return new WaitForSeconds(animEntry.Animation.Duration);
            skeletonAnimation.TryPlayAnimation(staticName, out TrackEntry animEntry2);
        }
    }
}
