/*
 * Plays and restores the activation look of a Findaway obstacle, which can use a legacy Animation,
 * a Spine SkeletonGraphic, or both. TriggerEffect is a coroutine that starts both, waits for the
 * longer one, then switches the skeleton to an optional static animation and only then sets
 * IsTriggered. SetTriggered sets the start or end look at once, with no waiting.
 */
using Spine.Unity;
using System;
using System.Collections;
using UnityEngine;
using Utilities;

namespace MG.Findaway
{
    public class MgFindawayObstacle : MonoBehaviour
    {
        [SerializeField]
        private Animation _animation;
        [SerializeField]
        private SkeletonGraphic _skeleton;
        [SerializeField]
        private string _activationAnimName;
        [SerializeField]
        private string _activatedStaticAnimName;

        public bool IsTriggered { get; private set; }

        public IEnumerator TriggerEffect()
        {
            // The wait is the longest of the animations present; with neither present it stays 0.
            float maxTime = 0.0f;
            if (_animation != null && _animation.clip != null)
            {
                _animation.Play();
                maxTime = _animation.clip.length;
            }

            if (_skeleton != null)
            {
                // Reads entry only when TryPlayAnimation succeeds, so the length
                // comes from the entry it gives back.
                if (SpineUtils.TryPlayAnimation(_skeleton, _activationAnimName, out var entry, false, gameObject))
                    maxTime = Math.Max(maxTime, entry.AnimationEnd);
            }

            yield return WaitForSecondsHelper.WaitRoutine(maxTime);

            if (!string.IsNullOrEmpty(_activatedStaticAnimName))
                SpineUtils.TryPlayAnimation(_skeleton, _activatedStaticAnimName, out var _, true);

            // IsTriggered is set only after the wait, so code reading it during the effect sees
            // the earlier value.
            IsTriggered = true;
        }

        public void SetTriggered(bool isTriggered)
        {
            IsTriggered = isTriggered;

            // Samples the legacy clip at its last or first frame, so the end or start pose appears
            // at once.
            if (_animation != null && _animation.clip != null)
                _animation.clip.SampleAnimation(gameObject, isTriggered ? _animation.clip.length : 0.0f);

            if (_skeleton != null)
            {
                // When triggered, the static animation is preferred, and the activation animation
                // is sampled at its end if the static name is empty or it fails to play; when not
                // triggered, the activation animation is started and frozen with TimeScale 0.
                if (isTriggered)
                {
                    if (string.IsNullOrEmpty(_activatedStaticAnimName) ||
                        !SpineUtils.TryPlayAnimation(_skeleton, _activatedStaticAnimName, out var _, true))
                        SpineUtils.SampleAnimationAtEnd(_skeleton, _activationAnimName);
                }
                else if (SpineUtils.TryPlayAnimation(_skeleton, _activationAnimName, out var entry, false))
                    entry.TimeScale = 0.0f;
            }
        }
    }
}
