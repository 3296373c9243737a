/*
 * Plays a scripted run of character lines as a stage task. Execute takes the lock and starts a
 * coroutine on the shared executor. For each line the coroutine may start a lip-sync Spine
 * animation, shows the localized line through ShowBbtRequest, plays the voice clip, and then waits
 * before moving to the next line. When all lines are done it calls HideBbt, releases the lock and
 * invokes the completion callback. Kill does the same cleanup without the callback, and also stops
 * the last voice.
 */
using System;
using System.Collections;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using Utilities;

namespace MG.Base.Tasks
{
    [Serializable]
    public class MgStageTaskCharacterDialogue : AMgStageTask
    {
        [SerializeField] private SkeletonAnimation _skeleton;
        [SerializeField] private string _staticAnimationName;
        [SerializeField] private CharacterLine[] _dialogueLines;
        
        /// <summary>
        /// Non-null only while the sequence is running, so Kill uses it to tell whether the lock is
        /// still held.
        /// </summary>
        private Coroutine _coroutine;
        /// <summary>
        /// Remembers the latest clip so Kill can stop it; it is not cleared when the sequence ends
        /// on its own.
        /// </summary>
        private AudioClip _lastPlayedVoice;

        public override void Init()
        {
        }

        public override void Execute(Action onComplete)
        {
            LockController.Instance.Lock(this);
            
            _coroutine = Executor.Instance.StartCoroutine(PlayStartDialogue(onComplete));
        }

        public override void Load()
        {
        }

        public override void Kill()
        {
            // A Kill after normal completion finds no coroutine, so it does not hide or unlock a
            // second time.
            if (_coroutine != null)
            {
                Executor.Instance.StopCoroutine(_coroutine);
                _coroutine = null;
                InterfaceController.Instance.HideBbt();
                LockController.Instance.UnLock(this);
            }

            if (_lastPlayedVoice != null)
            {
                AudioSystem.Instance.StopVoice(_lastPlayedVoice);
                _lastPlayedVoice = null;
            }
        }

        private IEnumerator PlayStartDialogue(Action onComplete)
        {
            yield return PlayDialogueSequence();
            
            InterfaceController.Instance.HideBbt();
            
            LockController.Instance.UnLock(this);
            // Cleared before onComplete runs, so a Kill made from the callback chain skips the
            // unlock.
            _coroutine = null;
            onComplete.Invoke();
        }

        private IEnumerator PlayDialogueSequence()
        {
            var currentDialogueIndex = 0;
            while (currentDialogueIndex < _dialogueLines.Length)
            {
                var line = _dialogueLines[currentDialogueIndex];
                
                if (line.IsLipsync)
                {
                    PlayLipSyncAnimation(line.AnimationName);
                }
                
                // Passes the table entry's shared key, not a translated value, along with the
                // table collection name.
                var text = LocalizationSettings.StringDatabase
                    .GetTableEntry(line.SpeechText.TableReference, line.SpeechText.TableEntryReference)
                    .Entry.SharedEntry.Key;
                InterfaceController.Instance.ShowBbtRequest(text, line.SpeechText.TableReference.TableCollectionName, true);

                // Wait time for a line that has no voice clip.
                var waitForSeconds = 2f;

                if (line.Voice != null)
                {
                    _lastPlayedVoice = line.Voice;
                    AudioSystem.Instance.PlayVoice(_lastPlayedVoice, true);
                    waitForSeconds = _lastPlayedVoice.length;
                }
                
                var timePassed = 0f;
                // With AutoPlayNext off, only a pointer release ends the wait. With it on, the
                // wait ends on a release or when the time runs out, whichever comes first. For
                // example, a 3.5 s clip with auto-play on moves to the next line after about 3.5 s
                // unless the player taps sooner.
                while ((!line.AutoPlayNext || timePassed < waitForSeconds) &&
                       !Pointer.current.press.wasReleasedThisFrame)
                {
                    timePassed += Time.deltaTime;

                    yield return null;
                }
                // One extra frame, because wasReleasedThisFrame stays true for the rest of the
                // frame. Without it, the release that ended this line would also end the next line
                // at once.
                yield return null;
                currentDialogueIndex++;
            }
        }

        /// <summary>
        /// Plays the lip-sync animation once without looping, then queues the static animation to
        /// follow it.
        /// </summary>
        private void PlayLipSyncAnimation(string lipsingAnimationName)
        {
            TrackEntry track;
            SpineUtils.TryPlayAnimation(_skeleton, lipsingAnimationName, out track, false);
            SpineUtils.TryAddAnimation(_skeleton, _staticAnimationName, out track);
        }

        [Serializable]
        internal class CharacterLine
        {
            public AudioClip Voice;
            public LocalizedString SpeechText;
            public string AnimationName;

            /// <summary>
            /// A line with an empty AnimationName leaves the skeleton's current animation
            /// untouched.
            /// </summary>
            public bool IsLipsync => !string.IsNullOrEmpty(AnimationName);
            public bool AutoPlayNext = true;
        }
    }
}
