/*
 * Runs a puzzle of center stick slots, each with a type from _types, and surrounding hexagons
 * whose stick type depends on how many times the ring has turned. Clicking a hexagon finds the
 * slot matching its current type, flies a copy of its stick there, lights the slot, marks the
 * hexagon used and turns every hexagon one _angleStep, keeping input locked until the copy fades.
 * The stage is won when all slots are lit, and failure is checked after each non-winning move.
 * When overlaying is off, a hexagon whose slot is already lit is rejected with a red flash.
 */
using System;
using System.Collections;
using DG.Tweening;
using MG.Base;
using UnityEngine;
using UnityEngine.UI;

namespace MG.Sandstormghosts
{
    public class MgSandstormghostsStage : AMgStageController<MgSandstormghostsStage.State>
    {
        public class State : IMgStageState
        {
            /// <summary>
            /// One flag per center stick slot, true once lit.
            /// </summary>
            public bool[] SticksState;
            /// <summary>
            /// One flag per hexagon, true once used.
            /// </summary>
            public bool[] HexagonsState;
            /// <summary>
            /// Number of one-step turns, kept in 0 to 360 / _angleStep - 1; hexagons sit at
            /// -NumberOfRotations × _angleStep degrees.
            /// </summary>
            public int NumberOfRotations;
        }

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed;

        private const float MOVE_DURATION = 0.3f;

        [SerializeField] private int _angleStep;
        [SerializeField] private Color _unusedStickColor;
        [SerializeField] private Color _usedStickColor;
        [SerializeField] private Color _centerStickColor;
        [SerializeField] private MgSandstormghostsHexagon[] _hexagons;
        /// <summary>
        /// Stick type of each center slot. GetDefaultState sizes both flag arrays by its length,
        /// and UpdateState and Skip index _sticks and _hexagons by the same index, so these three
        /// arrays are expected to have the same length.
        /// </summary>
        [SerializeField] private int[] _types;
        [SerializeField] private Image[] _sticks;
        [SerializeField] private Transform _centerSticksParent;
        [SerializeField] private AudioClip _resetAudio;
        [SerializeField] private AudioClip _rotateAudio;

        /// <summary>
        /// When true, a slot that is already lit can be lit again, using up another hexagon.
        /// </summary>
        [SerializeField] private bool _isPossibleToOverlaySticks = true;
        [SerializeField] private Color _wrongChoiceColor = Color.red;
        [SerializeField] private System.Collections.Generic.List<ActionStep> _onFailSteps;
        [SerializeField] private System.Collections.Generic.List<ActionStep> _onWrongMoveSteps;

        public override void Init()
        {
            foreach (var hexagon in _hexagons)
            {
                hexagon.Init();
            }
        }

        public override IMgStageState GetDefaultState()
        {
            var state = new State();
            state.SticksState = new bool[_types.Length];
            state.HexagonsState = new bool[_types.Length];
            state.NumberOfRotations = 0;
            return state;
        }

        public override void UpdateState(State state)
        {
            _state = state;
            for (int i = 0; i < _state.SticksState.Length; i++)
            {
                // Unlit slots show _usedStickColor and lit ones _centerStickColor; hexagon sticks
                // show _usedStickColor once used and _unusedStickColor before.
                _sticks[i].color = _state.SticksState[i] ? _centerStickColor : _usedStickColor;
                _hexagons[i].UpdateState(_state.HexagonsState[i],
                    -_state.NumberOfRotations * _angleStep,
                    _state.HexagonsState[i] ? _usedStickColor : _unusedStickColor);
            }
        }

        /// <summary>
        /// Hiding plays the reset sound, fades lit slots and used hexagon sticks back to their
        /// starting colors, and turns every hexagon back to 0 degrees; state is left unchanged. The
        /// callback hangs on the last hexagon's turn, which shares the others' duration, so at
        /// least one hexagon is needed.
        /// </summary>
        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            if (isVisible == false)
            {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_resetAudio);
                for (int i = 0; i < _state.SticksState.Length; i++)
                {
                    if (_state.SticksState[i] == true)
                    {
                        _sticks[i].DOColor(_usedStickColor, MOVE_DURATION);
                    }

                    if (_state.HexagonsState[i] == true)
                    {
                        _hexagons[i].AnimateColor(_unusedStickColor, MOVE_DURATION);
                    }
                }

                for (int i = 0; i < _hexagons.Length - 1; i++)
                {
                    _hexagons[i].transform.DOLocalRotate(new Vector3(0, 0, 0), MOVE_DURATION);
                }
                _hexagons[_hexagons.Length - 1].transform.DOLocalRotate(new Vector3(0, 0, 0), MOVE_DURATION)
                    .OnComplete(() =>
                    {
                        onComplete?.Invoke();
                    });
                return;
            }
            onComplete?.Invoke();
        }

        /// <summary>
        /// Besides returning the result, a non-winning check runs the failure check, which may
        /// raise OnStageFailed.
        /// </summary>
        public override bool CheckWin()
        {
            var result = Array.Exists(_state.SticksState, s => s == false) == false;
            if (result == false)
            {
                CheckIfStageFailed();
            }

            return result;
        }

        private void CheckIfStageFailed()
        {
            // With overlaying on, the stage fails once every hexagon is used while some slot is
            // still unlit.
            if (_isPossibleToOverlaySticks)
            {
                var isCanAttachMoreSticks = Array.Exists(_state.HexagonsState, h => h == false);
                if (isCanAttachMoreSticks == false)
                {
                    OnStageFailed?.Invoke();
                }
            }

            // With overlaying off, play continues if any unused hexagon's type at the current
            // rotation count matches an unlit slot; only that count is checked. Otherwise the fail
            // steps run, and OnStageFailed follows their completion.
            if (_isPossibleToOverlaySticks == false)
            {
                for (int i = 0; i < _state.SticksState.Length; i++)
                {
                    if (_state.SticksState[i] == false)
                    {
                        var stickType = _types[i];
                        for (int j = 0; j < _state.HexagonsState.Length; j++)
                        {
                            if (_state.HexagonsState[j] == false &&
                                _hexagons[j].GetCurrentType(_state.NumberOfRotations) == stickType)
                            {
                                return;
                            }
                        }
                    }
                }
                Executor.Execute(_onFailSteps, null, () =>
                {
                    OnStageFailed?.Invoke();
                });
            }
        }

        /// <summary>
        /// Lights every slot and uses every hexagon, reports that state, fades slots and hexagon
        /// sticks to their lit colors, waits one move duration, then confirms the win. The
        /// hexagons' rotation is left as it is.
        /// </summary>
        public override IEnumerator Skip(bool isChained)
        {
            _state.SticksState = new bool[_types.Length];
            _state.HexagonsState = new bool[_types.Length];
            for (int i = 0; i < _types.Length; i++)
            {
                _state.SticksState[i] = _state.HexagonsState[i] = true;
            }

            OnStateUpdate?.Invoke(_state);
            for (int i = 0; i < _types.Length; i++)
            {
                _sticks[i].DOColor(_centerStickColor, MOVE_DURATION);
                _hexagons[i].AnimateColor(_usedStickColor, MOVE_DURATION);
            }

            yield return new WaitForSeconds(MOVE_DURATION);
            if (CheckWin())
            {
                OnStageCompleted?.Invoke();
            }
        }

        public void OnHexClick(MgSandstormghostsHexagon hex)
        {
            LockController.Instance.Lock(this);

            var hexType = hex.GetCurrentType(_state.NumberOfRotations);
            // Maps the hexagon's type at the current count to the slot that accepts it.
            var indexOfType = Array.IndexOf(_types, hexType);

            // Rejected move: the wrong-move steps run without waiting, and the hexagon stick and
            // the slot flash _wrongChoiceColor, then return to their normal colors. Only then is
            // input unlocked, and state is unchanged.
            if (_isPossibleToOverlaySticks == false && _state.SticksState[indexOfType] == true)
            {
                Executor.Execute(_onWrongMoveSteps);
                hex.AnimateColor(_wrongChoiceColor, MOVE_DURATION);
                _sticks[indexOfType].DOColor(_wrongChoiceColor, MOVE_DURATION).OnComplete(() =>
                {
                    hex.AnimateColor(_unusedStickColor, MOVE_DURATION);
                    _sticks[indexOfType].DOColor(_centerStickColor, MOVE_DURATION).OnComplete(() =>
                    {
                        LockController.Instance.UnLock(this);
                    });
                });
                return;
            }

            // The hexagon is marked used immediately, but the state arrays change only after the
            // copy has arrived and faded.
            var tempStick = CreateTempStick(hex.Stick);
            hex.SetUsed(true, _usedStickColor);
            // The copy moves to the slot's localPosition, which lands on the slot when the slots
            // are children of _centerSticksParent.
            tempStick.transform.DOLocalMove(_sticks[indexOfType].transform.localPosition, MOVE_DURATION)
                .OnComplete(() =>
                {
                    _sticks[indexOfType].color = _centerStickColor;
                    // Places the slot just below the copy in draw order so the copy stays on top
                    // while it fades.
                    _sticks[indexOfType].transform.SetSiblingIndex(tempStick.transform.GetSiblingIndex() - 1);
                    tempStick.GetComponent<Image>().DOFade(0, MOVE_DURATION).OnComplete(() =>
                    {
                        Destroy(tempStick);
                        // With _angleStep 60 the count cycles through 0 to 5, so after 5 it
                        // returns to 0.
                        _state.NumberOfRotations = (_state.NumberOfRotations + 1) % (360 / _angleStep);
                        _state.SticksState[indexOfType] = true;
                        _state.HexagonsState[Array.IndexOf(_hexagons, hex)] = true;
                        OnStateUpdate?.Invoke(_state);
                        LockController.Instance.UnLock(this);
                        if (CheckWin())
                        {
                            OnStageCompleted?.Invoke();
                        }
                    });
                });

            // The turn target uses the count before the callback increments it. With _angleStep 60
            // and a count of 2, -120 - 60 = -180 wraps to 180, matching the -180 degrees
            // UpdateState gives for count 3; a count of 0 gives 300.
            int toRotate = -_state.NumberOfRotations * _angleStep - _angleStep;
            if (toRotate >= 360)
            {
                toRotate -= 360;
            }
            else if (toRotate < 0)
            {
                toRotate = (360 + toRotate);
            }

            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_rotateAudio);
            for (int i = 0; i < _hexagons.Length; i++)
            {
                _hexagons[i].transform.DOLocalRotate(new Vector3(0, 0, toRotate), MOVE_DURATION);
            }
        }
        
        /// <summary>
        /// Clones the stick under _centerSticksParent and copies its world position and rotation,
        /// so the copy starts exactly over the original whatever the parent's transform.
        /// </summary>
        private GameObject CreateTempStick(Transform prototype)
        {
            var result = Instantiate(prototype.gameObject, _centerSticksParent);
            result.transform.position = prototype.position;
            result.transform.eulerAngles = prototype.eulerAngles;
            return result;
        }
    }
}
