/*
 * Runs a swap-the-figures stage. Each figure and its shadow sit on slots whose positions are
 * captured at Init, and State.CurrentOrder[i] names the slot of figure i. The stage is won when
 * every figure reaches its target slot. A first click selects and highlights a figure. A click on
 * a second figure tweens both figures and their shadows into each other's slots, and the order
 * entries are swapped when the tweens end. Skip, reset and OnDisable clear the selection, which
 * makes a swap still in flight drop its order change.
 */
using System;
using System.Collections;
using DG.Tweening;
using MG.Base;
using UnityEngine;
using UnityEngine.UI;
using Random = System.Random;

namespace MG.Figures
{
    public class MmgFiguresStage : AMgStageController<MmgFiguresStage.State>
    {
        public class State : IMgStageState
        {
            public int[] CurrentOrder;
        }

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed = () => { };

        private const float TWEEN_DURATION = 0.5f;

        /// <summary>
        /// Slot positions come from the scene layout at Init: slot k is where figure k and shadow k
        /// started.
        /// </summary>
        private Vector2[] _figuresCoordinates;
        private Vector2[] _shadowsCoordinates;
        private PointerEnterHandler[] _pointerHandlers;
        private int[] _winOrder;

        /// <summary>
        /// -1 means no figure is selected.
        /// </summary>
        private int _selectedFigureIndex = -1;

        [SerializeField] private Transform[] _figures;
        [SerializeField] private Transform[] _shadows;
        [SerializeField] private Transform[] _winFiguresOrder;

        [Header("Sounds")]
        [SerializeField] private AudioClip _clickAudio;
        [SerializeField] private AudioClip _moveAudio;

        public override void Init()
        {
            if (_figures.Length != _shadows.Length || _figures.Length != _winFiguresOrder.Length)
            {
                // A count mismatch is only logged. The arrays below are still filled for as many
                // entries as there are figures.
                Debug.LogWarning("Number of 'Figures', 'Shadows' and 'Win Figures Order' must be equal!");
            }

            _figuresCoordinates = new Vector2[_figures.Length];
            _shadowsCoordinates = new Vector2[_shadows.Length];
            _pointerHandlers = new PointerEnterHandler[_figures.Length];
            _winOrder = new int[_winFiguresOrder.Length];

            for (var i = 0; i < _figuresCoordinates.Length; i++)
            {
                _figuresCoordinates[i] = _figures[i].localPosition;
                _shadowsCoordinates[i] = _shadows[i].localPosition;
                _pointerHandlers[i] = _figures[i].GetComponent<PointerEnterHandler>();
                // _winOrder[i] is the slot figure i must reach, which is its index in
                // _winFiguresOrder. Example: if _winFiguresOrder lists figures 2, 0, 1, then
                // _winOrder is [1, 2, 0].
                _winOrder[i] = Array.IndexOf(_winFiguresOrder, _figures[i]);
            }
        }

        public override IMgStageState GetDefaultState()
        {
            var firstState = new State { CurrentOrder = new int[_figures.Length] };

            for (var i = 0; i < firstState.CurrentOrder.Length; i++)
            {
                firstState.CurrentOrder[i] = i;
            }

            return firstState;
        }

        public override void UpdateState(State state)
        {
            _state = state;
            // Clearing the selection here also makes a pending swap callback discard its swap.
            _selectedFigureIndex = -1;

            for (int i = 0; i < _figures.Length; i++)
            {
                // Positions snap without tweens: figure i and shadow i go to slot CurrentOrder[i].
                _figures[i].localPosition = _figuresCoordinates[_state.CurrentOrder[i]];
                _shadows[i].localPosition = _shadowsCoordinates[_state.CurrentOrder[i]];
            }
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete = null)
        {
            if (isVisible)
            {
                onComplete?.Invoke();
            }
            else
            {
                UnfocusSelection();

                bool isResetNeeded = false;

                // Figures are tweened back to their starting slots only when the order differs
                // from the identity, and _state is not changed here.
                for (var i = 0; i < _state.CurrentOrder.Length; i++)
                {
                    if (_state.CurrentOrder[i] != i)
                    {
                        isResetNeeded = true;
                        break;
                    }
                }

                if (isResetNeeded == false)
                {
                    onComplete?.Invoke();
                }
                else
                {
                    StaticInstance<AudioSystem>.Instance.PlayEffectSound(_moveAudio);

                    for (var i = 1; i < _figures.Length; i++)
                    {
                        _figures[i].DOLocalMove(_figuresCoordinates[i], TWEEN_DURATION, false);
                        _shadows[i].DOLocalMove(_shadowsCoordinates[i], TWEEN_DURATION, false);
                    }

                    _figures[0].DOLocalMove(_figuresCoordinates[0], TWEEN_DURATION, false);
                    // onComplete hangs on shadow 0's tween, which has the same duration as the
                    // other moves, so it fires as all of them end.
                    _shadows[0].DOLocalMove(_shadowsCoordinates[0], TWEEN_DURATION, false)
                        .OnComplete(() => onComplete?.Invoke());
                }
            }
        }

        public override bool CheckWin()
        {
            // The stage is won when every figure's slot equals its entry in _winOrder.
            for (int i = 0; i < _state.CurrentOrder.Length; i++)
            {
                if (_state.CurrentOrder[i] != _winOrder[i])
                {
                    return false;
                }
            }

            return true;
        }

        public override IEnumerator Skip(bool isChained)
        {
            for (var i = 0; i < _state.CurrentOrder.Length; i++)
            {
                // The winning order is written and reported before the tweens start. The CheckWin
                // guard after the wait therefore holds.
                _state.CurrentOrder[i] = _winOrder[i];
            }

            OnStateUpdate?.Invoke(_state);
            UnfocusSelection();

            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_moveAudio);

            for (var i = 0; i < _figures.Length; i++)
            {
                _figures[i].DOLocalMove(_figuresCoordinates[_winOrder[i]], TWEEN_DURATION, false);
                _shadows[i].DOLocalMove(_shadowsCoordinates[_winOrder[i]], TWEEN_DURATION, false);
            }

            yield return new WaitForSeconds(TWEEN_DURATION);

            if (CheckWin()) OnStageCompleted?.Invoke();
        }

        /// <summary>
        /// Takes a figure's Transform and locks input through LockController. The lock is released
        /// at once for a select or deselect, and at the end of the swap tweens otherwise.
        /// </summary>
        public void OnFigureClick(Transform clickedFigure)
        {
            LockController.Instance.Lock(this);

            var clickedFigureIndex = Array.IndexOf(_figures, clickedFigure);

            if (_selectedFigureIndex == -1)
            {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_clickAudio);

                _selectedFigureIndex = clickedFigureIndex;

                SetFocusObject(_pointerHandlers[_selectedFigureIndex], false);

                LockController.Instance.UnLock(this);
                return;
            }

            if (_selectedFigureIndex == clickedFigureIndex)
            {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_clickAudio);

                _selectedFigureIndex = -1;

                SetFocusObject(_pointerHandlers[clickedFigureIndex], true);

                LockController.Instance.UnLock(this);
                return;
            }

            // Example: with order [0, 1, 2], selecting figure 0 and then clicking figure 2 moves
            // figure 2 to slot 0 and figure 0 to slot 2, and the callback leaves the order [2, 1,
            // 0].
            SetFocusObject(_pointerHandlers[_selectedFigureIndex], true);

            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_moveAudio);

            clickedFigure.DOLocalMove(_figuresCoordinates[_state.CurrentOrder[_selectedFigureIndex]], TWEEN_DURATION, false);
            _figures[_selectedFigureIndex].DOLocalMove(_figuresCoordinates[_state.CurrentOrder[clickedFigureIndex]], TWEEN_DURATION, false);
            _shadows[_selectedFigureIndex].DOLocalMove(_shadowsCoordinates[_state.CurrentOrder[clickedFigureIndex]], TWEEN_DURATION, false);
            _shadows[clickedFigureIndex].DOLocalMove(_shadowsCoordinates[_state.CurrentOrder[_selectedFigureIndex]], TWEEN_DURATION, false).OnComplete(() =>
            {
                // A skip, reset or disable during the tweens clears the selection; the swap is
                // then dropped, as they set the order anew.
                if (_selectedFigureIndex == -1)
                {
                    LockController.Instance.UnLock(this);
                    return;
                }

                (_state.CurrentOrder[_selectedFigureIndex], _state.CurrentOrder[clickedFigureIndex])
                    = (_state.CurrentOrder[clickedFigureIndex], _state.CurrentOrder[_selectedFigureIndex]);

                // The order entries change only once the tweens end, so a state reported mid-swap
                // still holds the old order.
                OnStateUpdate?.Invoke(_state);
                _selectedFigureIndex = -1;

                LockController.Instance.UnLock(this);

                if (CheckWin()) OnStageCompleted?.Invoke();
            });
        }

        /// <summary>
        /// Passing true hands the first child back to the PointerEnterHandler as its FocusObject,
        /// hidden and transparent. Passing false pins it visible and opaque as the selection mark
        /// and clears FocusObject, so the handler no longer holds it.
        /// </summary>
        private void SetFocusObject(PointerEnterHandler peh, bool newState)
        {
            GameObject pup = peh.transform.GetChild(0).gameObject;

            if (newState)
            {
                pup.GetComponent<Image>().color = new Color(1, 1, 1, 0);
                peh.FocusObject = pup;
                pup.SetActive(false);
            }
            else
            {
                pup.GetComponent<Image>().color = new Color(1, 1, 1, 1);
                pup.SetActive(true);
                peh.FocusObject = null;
            }
        }

        private void UnfocusSelection()
        {
            // Does nothing when no figure is selected.
            if (_selectedFigureIndex != -1)
            {
                SetFocusObject(_pointerHandlers[_selectedFigureIndex], true);
                _selectedFigureIndex = -1;
            }
        }

        private void OnDisable()
        {
            // Clearing the selection on disable also makes an unfinished swap drop its order
            // change.
            UnfocusSelection();
        }
    }
}
