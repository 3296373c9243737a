/*
 * Plays a randomly chosen Spine animation on track 0 of either a SkeletonGraphic or a
 * SkeletonAnimation. It waits a random time between _minTime and _maxTime before each pick, and
 * can return to a looping base animation in between. Matching clips are played through
 * AudioSystem. Editor-side helpers rebuild _animationsNames from the skeleton data. OnEnable
 * validates the fields and starts the loop coroutine, which plays one animation and waits for its
 * Complete event. OnDisable stops audio, detaches the event handler and stops the coroutine.
 */
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using Spine;
using Spine.Unity;
using UnityEngine;

/// <summary>
/// Use this script to show animations randomly on a gameobject
/// </summary>
public class RandomStaticAnimationPlayer : MonoBehaviour
{
    /// <summary>
    /// Chooses which skeleton field is used; the other one is ignored everywhere.
    /// </summary>
    [SerializeField]
    private bool _isUISpine;

    [SerializeField]
    private SkeletonGraphic _skeletonGraphic;

    [SerializeField]
    private SkeletonAnimation _skeletonAnimation;

    [SerializeField]
    private string[] _animationsNames;

    /// <summary>
    /// Matched to _animationsNames by index; names past the end of this array play without sound.
    /// </summary>
    [SerializeField]
    private AudioClip[] _animationsAudios;
    
    private int _audiosCount;

    [SerializeField]
    private float _minTime = 3;

    [SerializeField]
    private float _maxTime = 6;

    [SerializeField]
    private bool _returnToBaseStatic;

    private Spine.Animation[] _animations;
    private bool _hasAnimEnded;
    private TrackEntry _currentEntry;

    private AudioClip _currentPlayingAudio;

    [SerializeField]
    private string _baseStaticAnimName;

    [SerializeField]
    private AudioClip _baseStaticAnimAudio;

    public void ReadDocumentationOnConfluence()
    {
        Application.OpenURL("https://docs.example/wiki/spaces/PH/pages/406880264");
    }

    /// <summary>
    /// Builds dropdown entries from each animation's ToString text; returns null when the skeleton
    /// chosen by _isUISpine is not assigned.
    /// </summary>
    private IList<ValueDropdownItem<string>> GetAnimsNames()
    {
        FillAnimationsArray();
        if (_animations == null)
        {
            return null;
        }

        var names = new ValueDropdownList<string>();
        foreach (var animsName in _animations)
        {
            names.Add(animsName.ToString());
        }

        return names;
    }

    private void OnSkeletonValueChanged()
    {
        // Cleared because the old base name may not exist on the newly assigned skeleton.
        _baseStaticAnimName = string.Empty;

        if ((!_isUISpine && _skeletonAnimation == null) || (_isUISpine && _skeletonGraphic == null))
        {
            _animationsNames = new string[0];
            return;
        }

        FillAnimationsArray();
        FillAnimationsNamesArray();
    }

    private void FillAnimationsArray()
    {
        if (_isUISpine && _skeletonGraphic != null)
        {
            _animations = _skeletonGraphic.Skeleton.Data.Animations.ToArray();
        }
        else if (!_isUISpine && _skeletonAnimation != null)
        {
            _animations = _skeletonAnimation.Skeleton.Data.Animations.ToArray();
        }
        else
        {
            _animations = null;
        }
    }

    private void FillAnimationsNamesArray()
    {
        _animationsNames = new string[_animations.Length];
        for (int i = 0; i < _animations.Length; i++)
        {
            _animationsNames[i] = _animations[i].ToString();
        }
    }

    private void OnEnable()
    {
        // If any check fails, only a warning is logged and no coroutine starts, so the object
        // stays idle until it is enabled again.
        if ((_isUISpine && _skeletonGraphic == null) ||
            (!_isUISpine && _skeletonAnimation == null) ||
            _animationsNames.Length == 0 ||
            (_returnToBaseStatic && string.IsNullOrEmpty(_baseStaticAnimName)))
        {
            Debug.LogWarning("<color=red>RandomStaticAnimationPlayer:</color> check all fields.", gameObject);
            return;
        }

        if (_isUISpine && !_skeletonGraphic.gameObject.activeSelf)
        {
            _skeletonGraphic.gameObject.SetActive(true);
        }
        else if (!_isUISpine && !_skeletonAnimation.gameObject.activeSelf)
        {
            _skeletonAnimation.gameObject.SetActive(true);
        }

        // Cached so that SetAnimation can skip audio for indexes beyond the clip array.
        _audiosCount = _animationsAudios != null ? _animationsAudios.Length : 0;

        StartCoroutine(RandomAnimRoutine());
    }

    private void OnDisable()
    {
        if (AudioSystem.Instance != null && _currentPlayingAudio != null)
        {
            AudioSystem.Instance.StopEffect(_currentPlayingAudio);
        }

        if (_currentEntry != null)
        {
            // Detaching stops a pending Complete from restoring the base animation or setting the
            // flag after the component is disabled.
            _currentEntry.Complete -= OnEntryComplete;
            _currentEntry = null;
        }

        StopAllCoroutines();
    }

    private System.Collections.IEnumerator RandomAnimRoutine()
    {
        if (_returnToBaseStatic)
        {
            // The base animation starts looping before the first random wait.
            SetAnimation(true);
        }

        while (true)
        {
            yield return new WaitForSeconds(UnityEngine.Random.Range(_minTime, _maxTime));

            _hasAnimEnded = false;
            TrackEntry entry = SetAnimation(false);
            // Resetting TrackTime restarts the entry from its first frame even when the same
            // animation was already playing.
            entry.TrackTime = 0;

            entry.Complete += OnEntryComplete;
            _currentEntry = entry;
            // Random animations are set without looping, so Complete fires once at their end and
            // releases this wait.
            yield return new WaitWhile(() => _hasAnimEnded == false);
        }
    }

    private void OnEntryComplete(TrackEntry trackEntry)
    {
        // The handler removes itself so that one entry triggers it only once. It restores the base
        // animation before releasing the coroutine.
        trackEntry.Complete -= OnEntryComplete;
        if (_returnToBaseStatic)
        {
            SetAnimation(true);
        }
        _hasAnimEnded = true;
    }

    private TrackEntry SetAnimation(bool setBasic)
    {
        string animName;

        if (setBasic)
        {
            animName = _baseStaticAnimName;
            _currentPlayingAudio = _baseStaticAnimAudio;
            // The base clip starts with the base animation and is stopped in the random branch
            // below before a random clip plays.
            AudioSystem.Instance.PlayEffectSound(_baseStaticAnimAudio, true, 1, 1);
        }
        else
        {
            var randomIndex = UnityEngine.Random.Range(0, _animationsNames.Length);
            animName = _animationsNames[randomIndex];

            if (_returnToBaseStatic && _baseStaticAnimAudio != null)
            {
                AudioSystem.Instance.StopEffect(_baseStaticAnimAudio);
            }
            
            // Example: with 4 names and 2 clips, indexes 2 and 3 play silently and
            // _currentPlayingAudio keeps its previous clip.
            if (randomIndex < _audiosCount)
            {
                _currentPlayingAudio = _animationsAudios[randomIndex];
                AudioSystem.Instance.PlayEffectSound(_currentPlayingAudio, false, 1, 1);
            }
        }

        if (_isUISpine)
        {
            // setBasic doubles as the loop flag: the base animation loops, while random ones play
            // once.
            return _skeletonGraphic.AnimationState.SetAnimation(0, animName, setBasic);
        }

        return _skeletonAnimation.AnimationState.SetAnimation(0, animName, setBasic);
    }
}
