/*
 * Plays a randomly chosen Animator clip, by name, on layer 0 at random intervals between _minTime
 * and _maxTime. Between clips it can restore a base state, with matching audio through
 * AudioSystem. Instead of completion events, it waits for the length of the clip found by name in
 * the controller's animationClips. Editor-side helpers rebuild _animationsNames from the
 * controller. OnDisable stops audio and coroutines, then calls Rebind to reset the Animator.
 */
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

/// <summary>
/// Use this script to randomly play animations on an Animator
/// </summary>
public class RandomStaticUnityAnimationPlayer : MonoBehaviour
{
    [SerializeField]
    private Animator _animator;

    [SerializeField]
    private string[] _animationsNames;

    [SerializeField]
    private AudioClip[] _animationsAudios;

    [SerializeField]
    private float _minTime = 3;

    [SerializeField]
    private float _maxTime = 6;

    [SerializeField]
    private bool _returnToBaseStatic;
    
    private int _audiosCount;

    private AnimationClip[] _clips;
    private bool _hasAnimEnded;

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
    /// Lists every clip name in the assigned controller for a dropdown; returns null when no
    /// Animator is assigned.
    /// </summary>
    private IList<ValueDropdownItem<string>> GetAnimsNames()
    {
        if (_animator == null)
        {
            return null;
        }

        FillClipsArray();
        var names = new ValueDropdownList<string>();
        foreach (var animationClip in _clips)
        {
            names.Add(animationClip.name);
        }

        return names;
    }

    private void OnAnimatorChanged()
    {
        // Cleared because the old base name may not exist in the new controller.
        _baseStaticAnimName = null;
        if (_animator == null)
        {
            _animationsNames = new string[0];
            return;
        }

        FillClipsArray();
        FillAnimationsNamesArray();
    }

    private void FillClipsArray()
    {
        _clips = _animator.runtimeAnimatorController.animationClips;
    }

    private void FillAnimationsNamesArray()
    {
        _animationsNames = new string[_clips.Length];
        for (int i = 0; i < _clips.Length; i++)
        {
            _animationsNames[i] = _clips[i].name;
        }
    }

    private void OnEnable()
    {
        if (_animator == null || _animationsNames.Length == 0 || (_returnToBaseStatic && string.IsNullOrEmpty(_baseStaticAnimName)))
        {
            Debug.LogWarning("<color=red>RandomStaticUnityAnimationPlayer:</color> check all fields.", gameObject);
            return;
        }

        // Refreshed on every enable so that SetAnimation looks up lengths in the current
        // controller.
        FillClipsArray();

        // Forces the Animator's object active and enabled so that Play takes effect.
        _animator.gameObject.SetActive(true);
        _animator.enabled = true;

        _audiosCount = _animationsAudios != null ? _animationsAudios.Length : 0;

        StartCoroutine(RandomAnimRoutine());
    }

    private void OnDisable()
    {
        if (AudioSystem.Instance != null && _currentPlayingAudio != null)
        {
            AudioSystem.Instance.StopEffect(_currentPlayingAudio);
        }
        StopAllCoroutines();
        if (_animator != null)
        {
            // Rebind returns the Animator to its default state, so the next enable starts from a
            // clean pose.
            _animator.Rebind();
        }
    }

    private System.Collections.IEnumerator RandomAnimRoutine()
    {
        while (true)
        {
            // The base state is set at the start of every cycle, which also restores it after each
            // random clip.
            if (_returnToBaseStatic)
            {
                SetAnimation(true);
            }

            yield return new WaitForSeconds(UnityEngine.Random.Range(_minTime, _maxTime));

            float waitTime = SetAnimation(false);
            // Waits for the played clip's length in seconds before the next cycle.
            yield return StartCoroutine(WaitForSecondsHelper.WaitRoutine(waitTime));
        }
    }

    private float SetAnimation(bool setBasic)
    {
        string animName;

        if (setBasic)
        {
            animName = _baseStaticAnimName;
            _currentPlayingAudio = _baseStaticAnimAudio;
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
            
            if (randomIndex < _audiosCount)
            {
                _currentPlayingAudio = _animationsAudios[randomIndex];
                AudioSystem.Instance.PlayEffectSound(_currentPlayingAudio, false, 1, 1);
            }
        }

        // animName must equal a clip name, and Play below uses it as a state name, so states have
        // to be named after their clips.
        var clipParsedData = Array.Find(_clips, c => c.name == animName);

        // Plays on layer 0 from normalized time 0, restarting the state even if it is already
        // playing.
        _animator.Play(animName, 0, 0);
        return clipParsedData.length;
    }
}
