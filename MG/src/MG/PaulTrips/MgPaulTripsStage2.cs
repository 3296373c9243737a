/*
 * Second stage: the player strikes out note lines whose text contains one of the
 * _addressesToStrike. Each line's struck flag is stored in State.NoteTextsState. A click on a
 * matching line animates the strike, then sets the flag and raises OnStateUpdate; a click on any
 * other line does nothing. The stage is won when the count of struck lines equals the number of
 * addresses, and Skip strikes all remaining matches at once.
 */
using MG.Base;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace MG.PaulTrips
{
    public class MgPaulTripsStage2 : AMgStageController<MgPaulTripsStage2.State>
    {
        private const float TWEEN_DURATION = 0.3f;

        private bool _isSubscribedToClicks;

        [SerializeField]
        private string[] _addressesToStrike;
        [SerializeField]
        private MgPaulTripsNotetext[] _noteTexts;
        [Header("Sounds")]
        [SerializeField]
        private AudioClip _textStrikeSound;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed = () => { };

        public override void Init()
        {

        }

        public override IMgStageState GetDefaultState() => new State()
        {
            NoteTextsState = new int[_noteTexts.Length]
        };

        /// <summary>
        /// Draws strikes only for entries that are ON and never removes a strike that is already
        /// shown.
        /// </summary>
        public override void UpdateState(State state)
        {
            _state = state;
            for (int i = 0; i < _state.NoteTextsState.Length; i++)
            {
                if (_state.NoteTextsState[i] == (int)StatesEnum.ON)
                {
                    _noteTexts[i].StrikeText(true, false, false);
                }
            }
        }

        public override void BeginStage(Action onComplete)
        {
            if (!_isSubscribedToClicks)
            {
                foreach (var dot in _noteTexts)
                {
                    dot.OnNoteTextClick += OnNoteTextClick;
                }
                _isSubscribedToClicks = true;
            }
            base.BeginStage(onComplete);
        }

        public override void EndStage(Action onComplete)
        {
            UnsubscribeFromClicks();
            base.EndStage(onComplete);
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {

        }

        /// <summary>
        /// Counts the ON entries and compares the total with the target. For example, with 3
        /// addresses to strike, the third struck line wins.
        /// </summary>
        public override bool CheckWin()
        {
            int counter = 0;
            for (int i = 0; i < _state.NoteTextsState.Length; i++)
            {
                if (_state.NoteTextsState[i] == (int)StatesEnum.ON)
                {
                    counter++;
                }
            }
            return counter == _addressesToStrike.Length;
        }

        public override IEnumerator Skip(bool isChained)
        {            
            // For each address, takes the first note line whose text contains it. Lines already ON
            // are skipped, so only new strikes animate.
            List<int> indexesToAnimate = new List<int>();
            for (int i = 0; i < _addressesToStrike.Length; i++)
            {
                var index = Array.FindIndex(_noteTexts, x => x.TextMeshPro.text.Contains(_addressesToStrike[i]));
                if (_state.NoteTextsState[index] == (int)StatesEnum.OFF)
                {
                    indexesToAnimate.Add(index);
                    _state.NoteTextsState[index] = (int)StatesEnum.ON;
                }
            }
            OnStateUpdate?.Invoke(_state);
            for (int i = 0; i < indexesToAnimate.Count; i++)
            {
                // All new strike animations start together, after the updated state has been
                // reported.
                _noteTexts[indexesToAnimate[i]].StrikeText(true, false, true);
            }
            yield return new WaitForSeconds(TWEEN_DURATION);
            if (CheckWin())
            {
                OnStageCompleted?.Invoke();
            }
        }

        private void OnNoteTextClick(int clickedTextIndex)
        {
            LockController.Instance.Lock(this);
            // Only tests whether the clicked line contains any of the addresses; the found index
            // itself is not used.
            var index = Array.FindIndex(_addressesToStrike, x => _noteTexts[clickedTextIndex].TextMeshPro.text.Contains(x));
            // On a non-matching line the lock is released at once, with no sound and no change to
            // State.
            if (index == -1)
            {
                LockController.Instance.UnLock(this);
                return;
            }
            AudioSystem.Instance.PlayEffectSound(_textStrikeSound);
            // Clicking a line that is already struck replays the fill to 1 and sets the same flag
            // again, so the count does not change.
            _noteTexts[clickedTextIndex].StrikeText(true, false, true, () =>
            {
                // The flag is set only after the strike animation finishes.
                _state.NoteTextsState[clickedTextIndex] = (int)StatesEnum.ON;
                OnStateUpdate?.Invoke(_state);
                LockController.Instance.UnLock(this);
                if (CheckWin())
                {
                    OnStageCompleted?.Invoke();
                }
            });
        }

        private void OnDisable()
        {
            UnsubscribeFromClicks();
        }

        private void UnsubscribeFromClicks()
        {
            if (_isSubscribedToClicks)
            {
                foreach (var dot in _noteTexts)
                {
                    dot.OnNoteTextClick -= OnNoteTextClick;
                }
                _isSubscribedToClicks = false;
            }
        }

        public class State : IMgStageState
        {
            public int[] NoteTextsState;
        }
    }
}
