/*
 * Serializable names for walk, fall, win and death animations, plus a Spine SkeletonAnimation.
 */
using Spine.Unity;

namespace MG.PastTwo
{
    [System.Serializable]
    public struct PlyerAnimationsNames
    {
        public string walk;
        public string fall;
        public string win;
        public string death;
        public SkeletonAnimation animator;
    }
}
