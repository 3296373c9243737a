/*
 * Stage controller for a puzzle made of several scrollers, each of which must be turned to its win
 * index. State holds one index per scroller, in the same order as _scrollers. Scroller changes
 * write into the state and raise OnStateUpdate, while UpdateState pushes a saved state back into
 * the scrollers. After a change, an update or a skip, if every scroller is in its win position,
 * all input is disabled and OnStageCompleted fires.
 */
using System;
using System.Collections;
using DG.Tweening;
using MG.Base;
using UnityEngine;


namespace MG.MgTraps
{
    [RequireComponent(typeof(CanvasGroup))]
    public class MgTrapsController : AMgStageController<MgTrapsController.State>
    {
        [SerializeField] private Scroller[] _scrollers;

        private CanvasGroup _canvasGroup;
        
        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed = () => { };

        public override void Init()
        {
            foreach (var scroller in _scrollers)
            {
                scroller.Init();
                scroller.SetInput(true);
                // OnStageChanged writes into _state, so a state must be set through UpdateState
                // before the first scroller change.
                scroller.OnIndexChanged += OnStageChanged;
            }

            _canvasGroup = GetComponent<CanvasGroup>();
        }

        public override IMgStageState GetDefaultState()
        {
            // One slot per scroller. For example, three scrollers with start indexes 2, 0 and 1
            // give Values {2, 0, 1}.
            var state = new State() {Values = new int[_scrollers.Length]};

            for (int i = 0; i < _scrollers.Length; i++)
            {
                state.Values[i] = _scrollers[i].StartIndex;
            }

            return state;
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete = null)
        {
            _canvasGroup
                .DOFade(isVisible
                    ? 1f
                    : 0f, 0.3f)
                .OnComplete(() => onComplete?.Invoke());
        }

        public override bool CheckWin()
        {
            // Array.Find returns null when no scroller is out of place, so an empty _scrollers
            // array also counts as a win.
            return (Array.Find(_scrollers, x => !x.IsInWinPosition()) == null);
        }

        public override IEnumerator Skip(bool isChained)
        {
            OnStateUpdate?.Invoke(_state);

            foreach (var scroller in _scrollers)
            {
                scroller.ScrollTo(scroller.WinIndex);
            }

            // The win check runs right after the ScrollTo calls, so completion fires here only if
            // IsInWinPosition already reports true at this point.
            if (CheckWin())
            {
                foreach (var scroller in _scrollers)
                {
                    scroller.SetInput(false);
                }

                OnStageCompleted?.Invoke();
            }

            yield return null;
        }

        public override void UpdateState(State state)
        {
            _state = state;


            // Values[i] maps to _scrollers[i], so the state needs at least as many entries as
            // there are scrollers.
            for (int i = 0; i < _scrollers.Length; i++)
            {
                _scrollers[i].SetValue(_state.Values[i]);
            }

            if (CheckWin())
            {
                foreach (var scroller in _scrollers)
                {
                    scroller.SetInput(false);
                }

                OnStageCompleted?.Invoke();
            }
        }

        private void OnStageChanged(Scroller current, int newValue)
        {
            // The scroller's array position picks the slot. For example, if the second scroller
            // changes to 4, Values[1] becomes 4.
            _state.Values[Array.FindIndex(_scrollers, x => x == current)] = newValue;
            OnStateUpdate?.Invoke(_state);

            if (CheckWin())
            {
                foreach (var scroller in _scrollers)
                {
                    scroller.SetInput(false);
                }

                OnStageCompleted?.Invoke();
            }
        }

        public class State : IMgStageState
        {
            public int[] Values;
        }
    }
}
