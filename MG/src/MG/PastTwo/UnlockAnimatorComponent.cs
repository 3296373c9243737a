/*
 * Plays or freezes a Spine unlock animation and toggles a blocking collider to match.
 */
using Spine;
using Spine.Unity;
using UnityEngine;

namespace MG.PastTwo
{
    public class UnlockAnimatorComponent : MonoBehaviour
    {
        [SerializeField] private SkeletonAnimation _animator;
        [SerializeField] private string _animationName;
        [SerializeField] private Collider2D _blocker;

        private Spine.Animation _win;

        /// <summary>
        /// When state is true, the animation plays once from the start and the blocker is disabled;
        /// when false, the animation is frozen at its first frame and the blocker is enabled. A
        /// missing animator or animation leaves everything unchanged.
        /// </summary>
        public void PlayAnimate(bool state)
        {
            if (_animator == null) return;
            _win = _animator.state.Data.SkeletonData.FindAnimation(_animationName);
            if (_win == null) return;
            var track = _animator.AnimationState.SetAnimation(0, _animationName, false);
            _blocker.enabled = !state;
            track.TrackTime = 0;
            track.TimeScale = state ? 1 : 0;
        }
    }
}
