/*
 * Third stage: only dots whose address appears among the entries left after earlier stages are
 * enabled. Clicking one shows a popup with that address's localized note, and the next pointer
 * press closes it. Clicking the dot whose address contains _addressToFind marks the stage won and
 * circles the matching note line. State holds only IsWon, and note lines can't be clicked during
 * this stage.
 */
using MG.Base;
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;

namespace MG.PaulTrips
{
    public class MgPaulTripsStage3 : AMgStageController<MgPaulTripsStage3.State>
    {
        private const float TWEEN_DURATION = 0.3f;

        private bool _isSubscribedToClicks;
        /// <summary>
        /// Becomes true only once ShowPopup's completion callback has run; from then on, Update
        /// closes the popup on the next press.
        /// </summary>
        private bool _isPopupShown;

        [SerializeField]
        private MgPaulTripsDot[] _dots;
        [SerializeField]
        private string[] _addresses;
        [SerializeField]
        private MgPaulTripsNotetext[] _noteTexts;
        [SerializeField]
        private string[] _addressesLeftAfterPreviousStages;
        /// <summary>
        /// Parallel to _addressesLeftAfterPreviousStages: the key at index i belongs to entry i.
        /// </summary>
        [SerializeField]
        private string[] _localizationKeysFromNotesTable;
        [SerializeField]
        private string _addressToFind;
        [Header("Sounds")]
        [SerializeField]
        private AudioClip _onDotClickSound;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed = () => { };

        public override void Init()
        {

        }

        public override IMgStageState GetDefaultState() => new State()
        {
            IsWon = false
        };

        public override void UpdateState(State state)
        {
            _state = state;
            if (_state.IsWon)
            {
                // Restoring a won state circles the first note line containing _addressToFind,
                // without animation.
                var index = Array.FindIndex(_noteTexts, x => x.TextMeshPro.text.Contains(_addressToFind));
                _noteTexts[index].CircleText(true, false);
            }
            for (int i = 0; i < _dots.Length; i++)
            {
                // Enables dot i only if some remaining entry contains _addresses[i]; other dots
                // keep whatever state they already have.
                if (Array.FindIndex(_addressesLeftAfterPreviousStages, x => x.Contains(_addresses[i])) != -1)
                {
                    _dots[i].SetDotState(true, false);
                }
            }
        }

        public override void BeginStage(Action onComplete)
        {
            if (!_isSubscribedToClicks)
            {
                foreach (var dot in _dots)
                {
                    dot.OnDotClick += OnDotClick;
                }
                _isSubscribedToClicks = true;
            }
            for (int i = 0; i < _noteTexts.Length; i++)
            {
                _noteTexts[i].SetTextInteractable(false);
            }
            base.BeginStage(onComplete);
        }

        public override void EndStage(Action onComplete)
        {
            base.EndStage(onComplete);
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {

        }

        public override bool CheckWin()
        {
            return _state.IsWon;
        }

        public override IEnumerator Skip(bool isChained)
        {
            _state.IsWon = true;
            OnStateUpdate?.Invoke(_state);
            var index = Array.FindIndex(_noteTexts, x => x.TextMeshPro.text.Contains(_addressToFind));
            _noteTexts[index].CircleText(true, true);
            yield return new WaitForSeconds(TWEEN_DURATION);
            if (CheckWin())
            {
                OnStageCompleted?.Invoke();
            }
        }

        private void Update()
        {
            // Reads the Input System pointer directly, so a press anywhere hides the popup.
            if (_isPopupShown && Pointer.current.press.wasPressedThisFrame)
            {
                InterfaceController.Instance.HidePopup();
                _isPopupShown = false;
            }
        }

        private void OnDotClick(int clickedDotIndex)
        {
            LockController.Instance.Lock(this);
            AudioSystem.Instance.PlayEffectSound(_onDotClickSound);
            // The matched entry's index picks the key that is looked up in the "Notes"
            // localization table.
            var index = Array.FindIndex(_addressesLeftAfterPreviousStages, x => x.Contains(_addresses[clickedDotIndex]));
            // Cleared so that the popup being opened can't be closed before it has finished
            // showing.
            _isPopupShown = false;
            InterfaceController.Instance.ShowPopup(LocalizationController.GetLocalizedString("Notes", _localizationKeysFromNotesTable[index]), false, false, () =>
            {
                _isPopupShown = true;
            });
            // The win can happen only once. Later clicks on this dot still show the popup, but
            // they only release the lock.
            if (!_state.IsWon && _addresses[clickedDotIndex].Contains(_addressToFind))
            {
                _state.IsWon = true;
                var indexNoteText = Array.FindIndex(_noteTexts, x => x.TextMeshPro.text.Contains(_addressToFind));
                // The lock is held until the circle animation finishes.
                _noteTexts[indexNoteText].CircleText(true, true, () =>
                {
                    if (_state.IsWon)
                    {
                        OnStateUpdate?.Invoke(_state);
                    }
                    LockController.Instance.UnLock(this);
                    if (CheckWin())
                    {
                        OnStageCompleted?.Invoke();
                    }
                });
            }
            else
            {
                LockController.Instance.UnLock(this);
            }
        }

        private void OnDisable()
        {
            // A popup left open when the component is disabled is hidden, provided the
            // InterfaceController instance still exists.
            if (_isPopupShown && InterfaceController.Instance != null)
            {
                InterfaceController.Instance.HidePopup();
                _isPopupShown = false;
            }
            UnsubscribeFromClicks();
        }

        private void UnsubscribeFromClicks()
        {
            if (_isSubscribedToClicks)
            {
                foreach (var dot in _dots)
                {
                    dot.OnDotClick -= OnDotClick;
                }
                _isSubscribedToClicks = false;
            }
        }

        public class State : IMgStageState
        {
            public bool IsWon;
        }
    }
}
