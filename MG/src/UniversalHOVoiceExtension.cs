/*
 * Serializable helper, not a component, that plays a voice clip together with a one-shot Spine
 * lip-sync animation on track 0. It uses a MonoBehaviour passed in to run the waiting coroutine,
 * which waits until the animation completes or the Spine object is destroyed or deactivated. That,
 * or an interruption of the track entry, leads to StopVoiceWithLipsync, which stops the wait,
 * switches to the looping static animation and stops the voice.
 */
using System.Collections;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using Spine;
using Spine.Unity;
using UnityEngine;
using Utilities;

[System.Serializable]
public class UniversalHOVoiceExtension
{
    [SerializeField]
    private GameObject _spineObject;
    [SerializeField]
    private string _lipsyncAnimationName;
    [SerializeField]
    private string _staticAnimationName; 
    [SerializeField]
    private AudioClip _lipsyncAudioClip;

    /// <summary>
    /// Non-null only while a wait is running. StopVoiceWithLipsync uses this to decide whether to
    /// switch to the static animation, so a second stop call only stops the voice.
    /// </summary>
    private Coroutine _waitLipsincCompleteCoroutine;
    private MonoBehaviour _monoBehaviourForCoroutine;

    public void StartVoiceWithLipsync(MonoBehaviour monoBehaviourForCoroutine)
    {
        _monoBehaviourForCoroutine = monoBehaviourForCoroutine;

        if (_lipsyncAudioClip != null)
        {
            AudioSystem.Instance.PlayVoice(_lipsyncAudioClip);
        }
        
        if (_spineObject != null && _lipsyncAnimationName != null && _staticAnimationName != null)
        {
            
            var skeletonAnimation = _spineObject.GetComponent<IAnimationStateComponent>();

            // If the lip-sync animation is not found, the voice still plays, but nothing waits for
            // it or switches to static.
            if (!SpineUtils.TryFindAnimation(skeletonAnimation, _lipsyncAnimationName, out var anim, _spineObject)) return;

            var entry = skeletonAnimation.AnimationState.SetAnimation(0, anim, false);
            // Starts playback at the animation's start time.
            entry.TrackTime = entry.AnimationStart;

            void OnInterrupt(TrackEntry trackEntry)
            {
                // Unsubscribing first makes the handler run at most once.
                entry.Interrupt -= OnInterrupt;
                Log.Warning(Log.LogType.Developer, "Animation was interrupted!", _spineObject);
                StopVoiceWithLipsync();
            }
            
            entry.Interrupt += OnInterrupt;
            _waitLipsincCompleteCoroutine = _monoBehaviourForCoroutine.StartCoroutine(WaitLipsincComplete(_spineObject, entry, () =>
            {
                // Removing the interrupt handler before stopping keeps the switch to the static
                // animation from being reported as an interruption, since that switch replaces
                // this entry on track 0.
                entry.Interrupt -= OnInterrupt;
                StopVoiceWithLipsync();
            }));
        }
    }

    private IEnumerator WaitLipsincComplete(GameObject spineObj, TrackEntry trackEntry, System.Action onComplete)
    {
        // Checked once per frame; a destroyed object compares equal to null under Unity's rules.
        while (spineObj != null && spineObj.activeInHierarchy && !trackEntry.IsComplete)
        {
            yield return null;
        }

        if (spineObj == null)
        {
            Log.Warning(Log.LogType.Developer, "PlaySpineAnimation step was interrupted, cause Obj was destroyed!");
        }
        else if (!spineObj.activeInHierarchy)
        {
            Log.Warning(Log.LogType.Developer, $"PlaySpineAnimation step was interrupted, cause Obj was disabled! {spineObj}", spineObj);
        }
        
        // Runs after completion, destruction or deactivation alike.
        onComplete?.Invoke();
    }

    public void StopVoiceWithLipsync()
    {
        if(_waitLipsincCompleteCoroutine != null)
        {
            _monoBehaviourForCoroutine.StopCoroutine(_waitLipsincCompleteCoroutine);
            _waitLipsincCompleteCoroutine = null;
            
            SetAnimationToStatic();
        }

        if(_lipsyncAudioClip != null && AudioSystem.Instance != null)
        {
            AudioSystem.Instance.StopVoice(_lipsyncAudioClip);
        }
    }

    private void SetAnimationToStatic()
    {
        if (_spineObject != null && _lipsyncAnimationName != null && _staticAnimationName != null)
        {
            var skeletonAnimation = _spineObject.GetComponent<IAnimationStateComponent>();
            
            if (!SpineUtils.TryFindAnimation(skeletonAnimation, _staticAnimationName, out var anim, _spineObject)) return;

            skeletonAnimation.AnimationState.SetAnimation(0, anim, true);
        }
    }

    private IList<ValueDropdownItem<string>> GetAnimsNames()
    {
        if (_spineObject == null)
            return null;

        var skeletonAnimation = _spineObject.GetComponent<IAnimationStateComponent>();
        var animsList = skeletonAnimation.AnimationState.Data.SkeletonData.Animations.ToArray();

        ValueDropdownList<string> list = new ValueDropdownList<string>();
        
        foreach (var anim in animsList)
        {
            list.Add(anim.Name);
        }

        return list;
    }
}
