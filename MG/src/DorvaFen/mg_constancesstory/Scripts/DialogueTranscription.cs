/*
 * Plays a chosen dialogue line by line, pairing each line's voice clip with localized text in a
 * TextMeshPro field and moving through the lines with next and previous buttons. Init wires the
 * buttons, and SetDialogueIndex picks the dialogue and resets both line counters before
 * PlayDialogue starts it. Each voiced line raises OnDialogueLineEnd when its clip finishes or when
 * a button is clicked. Clicking next on the last line raises OnDialogueEnd instead.
 * _lastDialogueLineIndex records the furthest line reached, so revisited lines show text without
 * audio.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace DorvaFen.mg_constancesstory.Scripts
{
    /// <summary>
    /// One dialogue's data: both lists are read by the same line index, and only the key count
    /// decides where the dialogue ends.
    /// </summary>
    [Serializable]
    public class Dialogue
    {
        [SerializeField] private List<AudioClip> _audioClips;
        [SerializeField] private List<string> _localizationKeys;

        public List<AudioClip> GetAudioClips => _audioClips;
        public List<string> GetLocalizationKeys => _localizationKeys;
    }

    public class DialogueTranscription : MonoBehaviour
    {
        /// <summary>
        /// Passes the dialogue index, not the line index.
        /// </summary>
        public event Action<int> OnDialogueLineStart;
        public event Action OnDialogueLineEnd;
        public event Action<int> OnDialogueEnd;
        
        [SerializeField] private string _localizationTable;
        
        [SerializeField] private List<Dialogue> _dialogues;
        
        [SerializeField] private TextMeshProUGUI _textField;
        
        [SerializeField] private PointerEventsHandler _nextDialogueLineButton;
        [SerializeField] private GameObject _nextDialogueLineButtonLight;
        [SerializeField] private PointerEventsHandler _previousDialogueLineButton;
        /// <summary>
        /// Seconds after a voiced line starts before hovering the next button can light it.
        /// </summary>
        [SerializeField] private float _dialogueLineLockTime;

        private int _currentDialogueIndex;
        
        private int _currentDialogueLineIndex;
        /// <summary>
        /// Furthest line reached in the current dialogue; lines at or below it are shown again as
        /// text only.
        /// </summary>
        private int _lastDialogueLineIndex;

        public float GetDialogueLineLockTime => _dialogueLineLockTime;

        /// <summary>
        /// Each call adds one more subscription to both buttons.
        /// </summary>
        public void Init()
        {
            _nextDialogueLineButton.OnMouseClick += PlayNextDialogueLine;
            _previousDialogueLineButton.OnMouseClick += PlayPreviousDialogueLine;
        }

        /// <summary>
        /// Starts the chosen dialogue from its first line, with no lines yet counted as heard.
        /// </summary>
        public void SetDialogueIndex(int index)
        {
            _currentDialogueLineIndex = 0;
            _lastDialogueLineIndex = 0;
            _currentDialogueIndex = index;
        }

        public void PlayDialogue()
        {
            // The hover light is unhooked on every new line and rehooked after the lock time, so
            // hovering cannot light the button too early.
            _nextDialogueLineButton.OnMouseEnter -= ShowNextDialogueLineLight;
            _nextDialogueLineButton.OnMouseExit -= HideNextDialogueLineLight;
            
            OnDialogueLineStart?.Invoke(_currentDialogueIndex);
            
            // A dialogue without clips skips the voice, the line-end timer and the hover rehook,
            // so OnDialogueLineEnd then comes only from button clicks and the hover light stays
            // unhooked.
            if (_dialogues[_currentDialogueIndex].GetAudioClips.Count != 0)
            {
                // Audio clips and localization keys are matched by index, so each list must hold
                // at least as many entries as the lines played.
                StaticInstance<AudioSystem>.Instance.PlayVoice(_dialogues[_currentDialogueIndex].GetAudioClips[_currentDialogueLineIndex], true);
                // The clip length is in seconds; a button click cancels this timer through
                // StopAllCoroutines before it fires.
                StartCoroutine(DialogueLineEndDelayedCall(_dialogues[_currentDialogueIndex].GetAudioClips[_currentDialogueLineIndex].length));
                StartCoroutine(HighlightNextDialogueLine(_dialogueLineLockTime));
            }
            
            _textField.text = LocalizationController.GetLocalizedString(_localizationTable, _dialogues[_currentDialogueIndex].GetLocalizationKeys[_currentDialogueLineIndex]);
        }

        private void ShowNextDialogueLineLight(PointerEventsHandler handler)
        {
            _nextDialogueLineButtonLight.SetActive(true);
        }

        private void HideNextDialogueLineLight(PointerEventsHandler handler)
        {
            _nextDialogueLineButtonLight.SetActive(false);
        }

        private void PlayNextDialogueLine(PointerEventsHandler handler)
        {
            StaticInstance<AudioSystem>.Instance.StopAllVoices();
            
            OnDialogueLineEnd?.Invoke();
            
            // Cancels the pending line-end and hover-rehook coroutines of the line being left, so
            // they cannot fire during the next one.
            StopAllCoroutines();
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(CommonSounds.click_menu);
            _previousDialogueLineButton.gameObject.SetActive(true);

            // On the last line the dialogue ends instead of advancing, and the back button is
            // hidden.
            if (_currentDialogueLineIndex == _dialogues[_currentDialogueIndex].GetLocalizationKeys.Count - 1)
            {
                _previousDialogueLineButton.gameObject.SetActive(false);
                
                OnDialogueEnd?.Invoke(_currentDialogueIndex);
                return;
            }
            
            _currentDialogueLineIndex++;
            
            // Lines already heard are shown again as text only, without replaying voice or
            // restarting the lock timers.
            if (_currentDialogueLineIndex <= _lastDialogueLineIndex && _lastDialogueLineIndex != 0)
            {
                _textField.text = LocalizationController.GetLocalizedString(_localizationTable, _dialogues[_currentDialogueIndex].GetLocalizationKeys[_currentDialogueLineIndex]);
            }
            else
            {
                _lastDialogueLineIndex = _currentDialogueLineIndex;
                PlayDialogue();
            }
        }

        /// <summary>
        /// Adds the hover handlers only after the wait; PlayDialogue removes them first, so each
        /// line ends up with at most one pair.
        /// </summary>
        private IEnumerator HighlightNextDialogueLine(float time)
        {
            yield return new WaitForSeconds(time);
            _nextDialogueLineButton.OnMouseEnter += ShowNextDialogueLineLight;
            _nextDialogueLineButton.OnMouseExit += HideNextDialogueLineLight;
        }

        private IEnumerator DialogueLineEndDelayedCall(float time)
        {
            yield return new WaitForSeconds(time);
            OnDialogueLineEnd?.Invoke();
        }

        private void PlayPreviousDialogueLine(PointerEventsHandler handler)
        {
            StaticInstance<AudioSystem>.Instance.StopAllVoices();
            
            OnDialogueLineEnd?.Invoke();
            
            StopAllCoroutines();
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(CommonSounds.click_menu);
            // Nothing stops the index from dropping below zero here; the button is hidden only
            // when it reaches 0.
            _currentDialogueLineIndex--;

            if (_currentDialogueLineIndex == 0)
            {
                _previousDialogueLineButton.gameObject.SetActive(false);
            }
            
            _textField.text = LocalizationController.GetLocalizedString(_localizationTable, _dialogues[_currentDialogueIndex].GetLocalizationKeys[_currentDialogueLineIndex]);
        }
    }
}
