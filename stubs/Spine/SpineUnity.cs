// Stand-in for the Spine-Unity components (not their code): components holding a skeleton and an AnimationState stepped in engine time.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Spine.Unity
{
    public interface ISkeletonAnimation { Skeleton Skeleton { get; } }
    public interface IAnimationStateComponent { AnimationState AnimationState { get; } }

    /// <summary>Skeleton art is not shipped: the asset gives blank skeleton data that fills in names on lookup.</summary>
    public class SkeletonDataAsset : ScriptableObject
    {
        [NonSerialized] SkeletonData data;
        public SkeletonData GetSkeletonData(bool quiet) => data ??= new SkeletonData { Name = name };
    }

    /// <summary>Steps the animation states of enabled, living skeleton components once per frame.</summary>
    internal static class SpineTicker
    {
        static readonly List<(Behaviour owner, AnimationState state)> states = new List<(Behaviour, AnimationState)>();

        static SpineTicker()
        {
            StandIn.Engine.Tick += Step;
            StandIn.Engine.Resetting += states.Clear;
        }

        internal static AnimationState Create(Behaviour owner, SkeletonData data)
        {
            var s = new AnimationState(new AnimationStateData(data));
            states.Add((owner, s));
            return s;
        }

        static void Step()
        {
            states.RemoveAll(p => p.owner == null);
            foreach (var (owner, state) in states.ToArray())
                if (owner != null && owner.isActiveAndEnabled)
                    try { state.Update(Time.deltaTime); }
                    catch (Exception e) { Debug.LogException(e); }
        }
    }

    public class SkeletonRenderer : MonoBehaviour, ISkeletonAnimation
    {
        public SkeletonDataAsset skeletonDataAsset;
        [NonSerialized] Skeleton skeleton;
        public Skeleton Skeleton => skeleton ??= new Skeleton(skeletonDataAsset != null ? skeletonDataAsset.GetSkeletonData(true) : new SkeletonData());
    }

    public class SkeletonAnimation : SkeletonRenderer, IAnimationStateComponent
    {
        public bool loop;
        [NonSerialized] AnimationState animationState;
        public AnimationState AnimationState => animationState ??= SpineTicker.Create(this, Skeleton.Data);
        public AnimationState state => AnimationState;

        /// <summary>Name of the animation on track 0; setting it plays that animation with the loop flag.</summary>
        public string AnimationName
        {
            get => AnimationState.GetCurrent(0)?.Animation.Name;
            set { if (string.IsNullOrEmpty(value)) AnimationState.ClearTrack(0); else AnimationState.SetAnimation(0, value, loop); }
        }
    }

    public class SkeletonGraphic : UnityEngine.UI.Graphic, ISkeletonAnimation, IAnimationStateComponent
    {
        public SkeletonDataAsset skeletonDataAsset;
        [NonSerialized] Skeleton skeleton;
        [NonSerialized] AnimationState animationState;
        public Skeleton Skeleton => skeleton ??= new Skeleton(skeletonDataAsset != null ? skeletonDataAsset.GetSkeletonData(true) : new SkeletonData());
        public SkeletonData SkeletonData => Skeleton.Data;
        public AnimationState AnimationState => animationState ??= SpineTicker.Create(this, Skeleton.Data);
    }

    /// <summary>Keeps the named bone of a SkeletonGraphic; there is no bone motion to follow.</summary>
    public class BoneFollowerGraphic : MonoBehaviour
    {
        public SkeletonGraphic SkeletonGraphic;
        public string boneName;
        public bool followBoneRotation = true, followSkeletonFlip = true;
        [NonSerialized] public Bone bone;
    }
}
