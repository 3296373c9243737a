/*
 * Runs a stage where the player picks two notes and presses a button to test whether they form one
 * of the configured pairs. _notes_1[i] and _notes_2[i] are indexes into _notes that name pair i,
 * and PairsState[i] becomes 1 once that pair is found. Chosen notes move to one of two inquiry
 * positions, and their indexes are stored in ChosenNote1 and ChosenNote2, with -1 marking an empty
 * slot. A correct pair blocks both notes and fades in its conclusion under a lock before
 * publishing the state and checking for a win. A wrong pair runs configured action steps instead.
 */
using MG.Base;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace MG.Connections
{
    public class MmgConnectionsStage : AMgStageController<MmgConnectionsStage.State>
    {
        public class State : IMgStageState
        {
            /// <summary>
            /// One flag per pair, 0 for unfound and 1 for found, with the same length as _notes_1.
            /// </summary>
            public int[] PairsState;

            public int ChosenNote1;
            public int ChosenNote2;
        }

        /// <summary>
        /// Duration of the conclusion fade, in seconds.
        /// </summary>
        private const float TWEEN_TIME = 0.3f;

        [Header("Notes indexes")]
        [SerializeField] private int[] _notes_1;
        [SerializeField, Header("Notes' pairs indexes")] private int[] _notes_2;

        [SerializeField] private MmgConnectionsSmallNoteController[] _notes;
        /// <summary>
        /// Indexed by pair index, so it needs one entry per pair.
        /// </summary>
        [SerializeField] private CanvasGroup[] _conclusions;

        [SerializeField] private Button _findConnectionsButton;

        /// <summary>
        /// Element 0 is the position for the first chosen note and element 1 for the second.
        /// </summary>
        [SerializeField] private Vector2[] _inquiryCoordinates;
        [SerializeField] private List<ActionStep> _wrongConnectionSteps;

        [SerializeField, Header("Sounds")] private AudioClip _correctConnectionSound;
        [SerializeField] private AudioClip _chooseButtonSound;

        /// <summary>
        /// The conclusion currently shown. It is hidden again when a note is chosen, the state is
        /// restored or a wrong pair is tried.
        /// </summary>
        private CanvasGroup _activeConclusion;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed = () => { };


        private bool _wasInited = false;

        public override void Init()
        {   
            // This listener is removed again in OnDestroy.
            _findConnectionsButton.onClick.AddListener(TryFindConnection);

            foreach (var n in _notes)
            {
                n.MmgInit(this, _chooseButtonSound);
            }
        }

        public override IMgStageState GetDefaultState()
        {
            return new State()
            {
                PairsState = new int[_notes_1.Length],
                ChosenNote1 = -1,
                ChosenNote2 = -1,
            };
        }

        public override void UpdateState(State state)
        {
            _state = state;

            if (_activeConclusion != null)
            {
                _activeConclusion.alpha = 0;
                _activeConclusion = null;
            }

            foreach (var n in _notes)
                n.IsChosen = false;

            // Notes of found pairs are blocked and those of unfound pairs are unblocked, so
            // restoring an earlier state also undoes blocking.
            for (int i = 0; i < _notes_1.Length; i++)
            {
                _notes[_notes_1[i]].BlockNote(_state.PairsState[i] == 1 ? true : false);
                _notes[_notes_2[i]].BlockNote(_state.PairsState[i] == 1 ? true : false);
            }


            // Only chosen notes are repositioned here; the positions of other notes are left as
            // they are.
            if (_state.ChosenNote1 != -1)
            {
                _notes[_state.ChosenNote1].gameObject.transform.localPosition = _inquiryCoordinates[0];
                _notes[_state.ChosenNote1].IsChosen = true;
            }

            if (_state.ChosenNote2 != -1)
            {
                _notes[_state.ChosenNote2].gameObject.transform.localPosition = _inquiryCoordinates[1];
                _notes[_state.ChosenNote2].IsChosen = true;
            }

            CheckFindConnectionButton();
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete = null)
        {
            // Hiding completes at once. Showing first closes any open note held by PlayerInfo.
            if (isVisible == false)
            {
                onComplete?.Invoke();
            }
            else
            {
                if (PlayerInfo.Instance.ActiveNote != null)
                {
                    PlayerInfo.Instance.ActiveNote.CloseNote();
                }

                onComplete?.Invoke();
            }
        }

        public override bool CheckWin()
        {
            // True when no pair is still 0, so an empty pairs array also counts as won.
            return !Array.Exists(_state.PairsState, p => p == 0);
        }

        public override IEnumerator Skip(bool isChained)
        {
            // Clears both slots and marks every pair found. It then publishes the state and
            // redraws through UpdateState, which blocks every paired note.
            _state.ChosenNote1 = _state.ChosenNote2 = -1;

            for (int i = 0; i < _state.PairsState.Length; i++)
                _state.PairsState[i] = 1;

            OnStateUpdate?.Invoke(_state);

            UpdateState(_state);

            if (PlayerInfo.Instance.ActiveNote != null)
            {
                PlayerInfo.Instance.ActiveNote.CloseNote();
            }

            yield return null;

            if (CheckWin())
            {
                OnStageCompleted?.Invoke();
            }
        }

        public void ChooseNote(MmgConnectionsSmallNoteController note)
        {
            // Fills slot 1 if it is empty and otherwise puts the note in slot 2. This method does
            // not itself check whether slot 2 is free; IsEnoughSpaceLeft reports that.
            if (_state.ChosenNote1 == -1)
            {
                note.gameObject.transform.localPosition = _inquiryCoordinates[0];
                _state.ChosenNote1 = Array.IndexOf(_notes, note);
            }
            else
            {
                note.gameObject.transform.localPosition = _inquiryCoordinates[1];
                _state.ChosenNote2 = Array.IndexOf(_notes, note);
            }

            if (_activeConclusion != null)
            {
                _activeConclusion.alpha = 0;
                _activeConclusion = null;
            }

            CheckFindConnectionButton();
            OnStateUpdate?.Invoke(_state);
        }

        private void CheckFindConnectionButton()
        {
            if (_state.ChosenNote1 != -1 && _state.ChosenNote2 != -1)
            {
                _findConnectionsButton.interactable = true;
            }
            else
            {
                _findConnectionsButton.interactable = false;
            }
        }

        public void RemoveNote(MmgConnectionsSmallNoteController note)
        {
            // A note that is not in slot 1 is treated as being in slot 2, which is then cleared.
            if (_state.ChosenNote1 == Array.IndexOf(_notes, note))
            {
                _state.ChosenNote1 = -1;
            }
            else
            {
                _state.ChosenNote2 = -1;
            }

            CheckFindConnectionButton();
            OnStateUpdate?.Invoke(_state);
        }

        private void TryFindConnection()
        {
            int n1 = _state.ChosenNote1;
            int n2 = _state.ChosenNote2;

            for (int i = 0; i < _notes_1.Length; i++)
            {
                // Pairs match in either order. For example, with _notes_1[2] = 5 and _notes_2[2] =
                // 8, choosing note 8 and then note 5 still finds pair 2.
                if ((_notes_1[i] == n1 && _notes_2[i] == n2) || (_notes_1[i] == n2 && _notes_2[i] == n1))
                {
                    _state.PairsState[i] = 1;
                    ShowPairAsFound(i);
                    // Returning here skips the wrong-pair handling below.
                    return;
                }
            }

            if (_activeConclusion != null)
            {
                _activeConclusion.alpha = 0;
                _activeConclusion = null;
            }

            // After a wrong attempt, the chosen notes stay in their slots.
            Executor.Execute(_wrongConnectionSteps);
        }

        public bool IsEnoughSpaceLeft()
        {
            return (_state.ChosenNote1 == -1) || (_state.ChosenNote2 == -1);
        }

        private void ShowPairAsFound(int pairIndex)
        {
            // The lock stays on until the conclusion fade completes and AfterPairFound releases
            // it.
            LockController.Instance.Lock(this);
            AudioSystem.Instance.PlayEffectSound(_correctConnectionSound);

            _notes[_state.ChosenNote1].BlockNote(true);
            _notes[_state.ChosenNote2].BlockNote(true);

            // The slots are cleared before the fade starts, but the state is only published after
            // the fade ends.
            _state.ChosenNote1 = -1;
            _state.ChosenNote2 = -1;
            CheckFindConnectionButton();

            _activeConclusion = _conclusions[pairIndex];
            _activeConclusion.DOFade(1f, TWEEN_TIME).OnComplete(() =>
            {
                AfterPairFound();
            });
        }

        private void AfterPairFound()
        {
            // Publishes the found pair and the cleared slots together, once the animation is done.
            OnStateUpdate?.Invoke(_state);

            LockController.Instance.UnLock(this);

            if (CheckWin())
            {
                OnStageCompleted?.Invoke();
            }
        }

        
        private void OnDestroy()
        {
            _findConnectionsButton.onClick.RemoveListener(TryFindConnection);
        }
    }
}
