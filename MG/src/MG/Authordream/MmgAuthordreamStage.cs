/*
 * Builds a word from button presses by flying letter objects along waypoint paths into a row of
 * slots. The newest letter always lands in slot 0 and earlier ones shift one slot further out.
 * State.Letters grows only when a letter's tween finishes. At that point the state is published,
 * CheckWin compares it with the target order, and a full but wrong word runs the fail steps.
 * UpdateState and Skip rebuild the same slot layout from a state, the first instantly and the
 * second by replaying the entries one at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MG.Base;
using TMPro;
using UnityEngine;

namespace MG.Authordream
{
    public class MmgAuthordreamStage : AMgStageController<MmgAuthordreamStage.State>
    {
        /// <summary>
        /// Target sequence; CheckWin compares the accumulated Letters with it, and its length caps
        /// how many letters can be entered.
        /// </summary>
        [SerializeField] private string _lettersInPressOrder;
        [SerializeField] private Transform[] _movingLetters;
        [SerializeField] private CanvasGroup _movingLettersParentCanvas;
        [SerializeField] private List<ActionStep> _stepsOnFail;
        /// <summary>
        /// Slot paths indexed by distance from the newest letter: slot 0 receives the letter just
        /// pressed, slot 1 the one before it, and so on; a letter rests at the last waypoint of its
        /// slot.
        /// </summary>
        [SerializeField] private Position[] _positions;
        [SerializeField] private float _moveDuration = 0.8f;
        [Header("Sounds")] 
        [SerializeField] private AudioClip[] _onButtonClickSounds;
        [SerializeField] private AudioClip _skipSound;

        /// <summary>
        /// Text components taken from the first child of each moving letter, in the same order as
        /// _movingLetters.
        /// </summary>
        private TextMeshProUGUI[] _movingTMPros;
        /// <summary>
        /// Shared rest position for every letter, copied from the first letter at Init;
        /// SetStartCoordinates returns all letters here.
        /// </summary>
        private Vector2 _startCoordinates;
        
        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed = () => { };
        
        /// <summary>
        /// Expects equal lengths for the letters, the press order and the positions, but a mismatch
        /// only logs a warning. Each slot's waypoint local positions are cached into Coordinates
        /// because DOLocalPath takes an array of points, so waypoints moved after Init are not
        /// followed.
        /// </summary>
        public override void Init()
        {
            if (_movingLetters.Length != _lettersInPressOrder.Length || _movingLetters.Length != _positions.Length)
                Debug.LogWarning("MovingLetters, LettersInPressOrder and Positions must have the same length!");
            _startCoordinates = _movingLetters[0].localPosition;
            _movingTMPros = new TextMeshProUGUI[_movingLetters.Length];
            for (int i = 0; i < _movingTMPros.Length; i++)
            {
                _movingTMPros[i] = _movingLetters[i].GetChild(0).GetComponent<TextMeshProUGUI>();
                _positions[i].Coordinates = new Vector3[_positions[i].Waypoints.Length];
                for (int j = 0; j < _positions[i].Coordinates.Length; j++)
                {
                    _positions[i].Coordinates[j] = _positions[i].Waypoints[j].localPosition;
                }
            }
        }
        
        public override IMgStageState GetDefaultState()
        {
            return new State
            {
                Letters = string.Empty
            };
        }

        /// <summary>
        /// Snaps letters to their rest slots without animation, newest into slot 0. With Letters
        /// "AB", letter 1 shows "B" at the end of slot 0 and letter 0 shows "A" at the end of slot
        /// 1.
        /// </summary>
        public override void UpdateState(State state)
        {
            _state = state;
            int currentPositionIndex = 0;
            for (int j = _state.Letters.Length - 1; j > -1; j--)
            {
                Transform currentMovingLetter = _movingLetters[j];
                Transform[] coordinates = _positions[currentPositionIndex].Waypoints;
                currentMovingLetter.localPosition = coordinates[coordinates.Length - 1].localPosition;
                _movingTMPros[j].text = _state.Letters.Substring(j, 1);
                currentPositionIndex++;
            }
        }

        private void SetStartCoordinates()
        {
            for (int i = 0; i < _movingLetters.Length; i++)
                _movingLetters[i].localPosition = _startCoordinates;
        }

        /// <summary>
        /// Hiding fades the letters out only when some were entered, otherwise the callback runs at
        /// once; showing restores start positions and full opacity instantly so the next round
        /// begins from the rest point.
        /// </summary>
        public override void SetVisibleForReset(bool isVisible, Action onComplete = null)
        {
            if (!isVisible)
            {
                if (_state.Letters.Length > 0)
                {
                    _movingLettersParentCanvas.DOFade(0, _moveDuration).OnComplete(() =>
                    {
                        onComplete?.Invoke();
                    });
                }
                else onComplete?.Invoke();
            }
            else
            {
                SetStartCoordinates();
                _movingLettersParentCanvas.alpha = 1;
                onComplete?.Invoke();
            }
        }

        public override bool CheckWin()
        {
            return string.Equals(_state.Letters, _lettersInPressOrder);
        }

        /// <summary>
        /// Publishes the solved state before animating; letters already placed fade out and return
        /// to the start first.
        /// </summary>
        public override IEnumerator Skip(bool isChained)
        {
            bool needToMove = _state.Letters.Length > 0;
            _state.Letters = _lettersInPressOrder;
            OnStateUpdate?.Invoke(_state);
            if (needToMove)
            {
                _movingLettersParentCanvas.DOFade(0, _moveDuration);
                yield return new WaitForSeconds(_moveDuration);
                SetStartCoordinates();
                _movingLettersParentCanvas.alpha = 1;
            }
            for (int i = 0; i < _state.Letters.Length; i++)
                _movingTMPros[i].text = _state.Letters.Substring(i, 1);
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_skipSound);
            // Replays the entries one per _moveDuration: in round i letter j travels to slot i -
            // j. For three letters, round 0 sends letter 0 to slot 0, round 1 sends letters 0 and
            // 1 to slots 1 and 0, and round 2 ends with letters 0, 1, 2 in slots 2, 1, 0, the
            // layout UpdateState gives.
            for (int i = 0; i < _state.Letters.Length; i++)
            {
                int currentPositionIndex = i;
                for (int j = 0; j < i + 1; j++)
                {
                    _movingLetters[j].DOLocalPath(_positions[currentPositionIndex].Coordinates, _moveDuration, PathType.CatmullRom, PathMode.Ignore, 5);
                    currentPositionIndex--;
                }
                yield return new WaitForSeconds(_moveDuration);
            }
            if (CheckWin())
                OnStageCompleted?.Invoke();
        }

        /// <summary>
        /// Locks input for the whole move and every path unlocks. A press when all letters are used
        /// runs the fail steps and adds nothing.
        /// </summary>
        public void OnButtonClick(TextMeshProUGUI tmpro)
        {
            LockController.Instance.Lock(this);
            if (_state.Letters.Length == _lettersInPressOrder.Length)
            {
                Executor.Execute(_stepsOnFail);
                LockController.Instance.UnLock(this);
                return;
            }
            if (_onButtonClickSounds != null && _onButtonClickSounds.Length > 0)
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_onButtonClickSounds[UnityEngine.Random.Range(0, _onButtonClickSounds.Length)]);
            // Each existing letter shifts one slot further out: with two letters entered, letter 1
            // moves to slot 1 and letter 0 to slot 2, leaving slot 0 for the new one.
            int currentPositionIndex = 1;
            for (int i = _state.Letters.Length - 1; i > -1; i--)
            {
                _movingLetters[i].DOLocalPath(_positions[currentPositionIndex].Coordinates, _moveDuration, PathType.CatmullRom, PathMode.Ignore, 5);
                currentPositionIndex++;
            }
            int newLetterID = _state.Letters.Length;
            _movingTMPros[newLetterID].text = tmpro.text;
            // Letters is only extended when the new letter arrives, so the state update, unlock,
            // win check and fail steps all wait for this tween.
            _movingLetters[newLetterID].DOLocalPath(_positions[0].Coordinates, _moveDuration, PathType.CatmullRom, PathMode.Ignore, 5).OnComplete(() =>
            {
                _state.Letters += tmpro.text;
                OnStateUpdate?.Invoke(_state);
                LockController.Instance.UnLock(this);
                if (CheckWin())
                    OnStageCompleted?.Invoke();
                else if (_state.Letters.Length == _lettersInPressOrder.Length)
                {
                    Executor.Execute(_stepsOnFail);
                }
            });
        }

        public class State : IMgStageState
        {
            public string Letters;
        }

        [Serializable]
        public class Position
        {
            public Transform[] Waypoints;
            /// <summary>
            /// Filled by Init from Waypoints and not serialized.
            /// </summary>
            [NonSerialized] public Vector3[] Coordinates;
        }
    }
}
