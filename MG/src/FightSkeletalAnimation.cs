using Spine.Unity;
using System;
using System.Collections;
using UnityEngine;
using Utilities;

///<summary>
/// This is the new entityAnimation System for the rock down stage, while there are two other alternatives throughout the game, 
/// none of them worked when I checked with an animator and an unassigned skeleton
/// It functions using IEnumertor to play an animation and return to an idle.
///</summary>

public class FightSkeletalAnimation : MonoBehaviour
{
    [SerializeField] private SkeletonAnimation _setAnimation;
    [SerializeField] private string _staticName;

    public bool IsAnimationPlaying { get; set; }
    /// <summary>
    /// length stays 0 when an animation is already running or the name is not found, so callers can
    /// detect that nothing played.
    /// </summary>
    public void PlayAnimation(string name, out float length, bool isLooped = false)
    {
        length = 0;

        if (IsAnimationPlaying)
        {
            return;
        }

        // The track is started unlooped here, then AnimationRoutine sets it again with isLooped
        // and returns to the idle after length seconds.
        if (_setAnimation.TryGetComponent(out IAnimationStateComponent comp) && SpineUtils.TryFindAnimation(comp, name, out Spine.Animation anim, _setAnimation.gameObject))
        {
            var track = comp.AnimationState.SetAnimation(0, anim, false);
            track.TrackTime = track.AnimationStart;
            length = track.AnimationEnd;
            StartCoroutine(AnimationRoutine(name, isLooped, length));
        }
    }

    public void SetAnimation(string name, Action onComplete = null, bool isLooped = false)
    {
        // Without a callback, the idle animation is looped once this one completes.
        if (onComplete == null)
        {
            onComplete = () => 
            { 
                _setAnimation.AnimationState.SetAnimation(0, _staticName, true); 
            };
        }
        
        var track = _setAnimation.AnimationState.SetAnimation(0, name, isLooped);
        // Complete fires at each loop end for looped tracks, so the callback can run many times.
        track.Complete += (trackEntry) => 
        { 
            onComplete?.Invoke(); 
        };
        // Zero mix makes the change instant, with no blend from the previous animation.
        track.MixDuration = 0f;
    }

    /// <summary>
    /// Cancels any pending return to idle so the new animation is not cut short by an older timer.
    /// </summary>
    public void ForcePlayAnimation(string name, bool isLooped = false, float timeToSwitch = 1.5f)
    {
        StopAllCoroutines();
        IsAnimationPlaying = false;
        StartCoroutine(AnimationRoutine(name, isLooped, timeToSwitch));
    }

    /// <summary>
    /// The idle swap is timed by seconds, not by the track's own end, so a timeToSwitch shorter
    /// than the animation cuts it off.
    /// </summary>
    private IEnumerator AnimationRoutine(string name, bool isLooped, float timeToSwitch)
    {
        IsAnimationPlaying = true;
        _setAnimation.state.SetAnimation(0, name, isLooped);

        yield return new WaitForSeconds(timeToSwitch);

        _setAnimation.state.SetAnimation(0, _staticName, true);

        IsAnimationPlaying = false;
    }
}
