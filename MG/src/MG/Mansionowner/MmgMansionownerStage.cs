/*
 * Runs a colouring puzzle: the player picks a thread colour, then clicks picture parts, and a part
 * is filled only when the chosen colour matches its entry in the win colour list. The state holds
 * one value, 0 or 1, per part plus the selected colour index. In normal mode parts start at 0 and
 * must reach 1; in reversed mode it is the other way round. A click locks input and runs a
 * configured list of action steps for a wrong or a right colour. A right colour also writes the
 * part's new value, reports the state and checks for a win before unlocking. Init must run before
 * UpdateState, which rebuilds the visuals from a stored state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MG.Base;
using UnityEngine;
using UnityEngine.UI;

namespace MG.Mansionowner
{
    public class MmgMansionownerStage : AMgStageController<MmgMansionownerStage.State>
    {
        private const float TWEEN_DURATION = 0.5f;

        [SerializeField] private MmgMansionownerObject[] _pictureParts;

        /// <summary>
        /// Indexed by part id, each entry is the colour index that part needs. Example: if entry 2
        /// is 3, part 2 accepts only colour 3.
        /// </summary>
        [SerializeField] private int[] _winColorIndexes;

        [SerializeField] private Image[] _colors;

        [SerializeField] private Image _thread;

        [SerializeField] private Sprite[] _threadSprites;

        /// <summary>
        /// Run by the executor on a wrong colour and on a right one. _currentPicturePart is set
        /// before either list runs, for the public animation methods below that act on it.
        /// </summary>
        [SerializeField] private List<ActionStep> _wrongColorSteps;

        [SerializeField] private List<ActionStep> _correctColorSteps;

        [SerializeField] private Transform _animationObject;

        [SerializeField] [Tooltip("Reversed mechanics means that player sees a colored picture and needs to click on its parts to fade them.")]
        private bool _isReversedMechanics;

        /// <summary>
        /// The part chosen by the latest click. ShowColoredPartAlphaAndResetAnimation and
        /// SetAnimationCoords use it, so a click has to come first.
        /// </summary>
        private CanvasGroup _currentPicturePart;
        private PointerEnterHandler[] _colorsFocusComponents;

        public class State : IMgStageState
        {
            public int[] PicturePartsState;
            public int CurrentColor;
        }
        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed = () => { };

        public override void Init()
        {
            _colorsFocusComponents = new PointerEnterHandler[_colors.Length];
            for (int i = 0; i < _colorsFocusComponents.Length; i++)
            {
                _colorsFocusComponents[i] = _colors[i].GetComponent<PointerEnterHandler>();
            }
            
            // Each part learns its array index, which the click handler then uses as the key into
            // the state array and the win colour array.
            for (int i = 0; i < _pictureParts.Length; i++)
            {
                _pictureParts[i].Init(this, i);
            }
        }

        public override IMgStageState GetDefaultState()
        {
            State state = new State
            {
                PicturePartsState = new int[_pictureParts.Length],
                CurrentColor = 0
            };

            for (int i = 0; i < state.PicturePartsState.Length; i++)
            {
                // Normal mode starts every part hidden (0); reversed mode starts every part shown
                // (1).
                state.PicturePartsState[i] = _isReversedMechanics ? 1 : 0;
            }

            return state;
        }

        public override void UpdateState(State state)
        {
            _state = state;

            // Resets all highlights, then marks only the current colour. Its enter handler is
            // disabled so hovering does not change it, and its focus is forced on and fully
            // opaque.
            for (int i = 0; i < _colorsFocusComponents.Length; i++)
            {
                _colorsFocusComponents[i].enabled = true;
                _colorsFocusComponents[i].FocusObject.SetActive(false);
            }
            
            _thread.sprite = _threadSprites[_state.CurrentColor];
            _colorsFocusComponents[_state.CurrentColor].enabled = false;
            _colorsFocusComponents[_state.CurrentColor].FocusObject.SetActive(true);
            _colorsFocusComponents[_state.CurrentColor].FocusObject.GetComponent<Image>().color = new Color(1,1,1,1);

            for (int i = 0; i < _pictureParts.Length; i++)
            {
                // The state values 0 and 1 serve directly as alpha. A part takes clicks only while
                // it is unfinished: while it is 0 in normal mode, or 1 in reversed mode.
                _pictureParts[i].CanvasGroup.alpha = _state.PicturePartsState[i];
                if (_state.PicturePartsState[i] == 1)
                {
                    _pictureParts[i].CanvasGroup.blocksRaycasts = _isReversedMechanics;
                }
                else
                {
                    _pictureParts[i].CanvasGroup.blocksRaycasts = !_isReversedMechanics;
                }
            }
            
            // After a win the colour picker stops taking clicks.
            SetRaycast(!CheckWin());
        }

        private void SetRaycast(bool newValue)
        {
            foreach (var colorImage in _colors)
            {
                colorImage.raycastTarget = newValue;
            }
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            if (!isVisible)
            {
                bool hidingStarted = false;
                for (int i = 0; i < _pictureParts.Length; i++)
                {
                    // Picks the parts already finished (1 in normal mode, 0 in reversed mode) and
                    // fades them back to their starting alpha. If none qualify, the callback still
                    // runs after a zero wait.
                    if ((_state.PicturePartsState[i] == 1 && !_isReversedMechanics) || (_state.PicturePartsState[i] == 0 && _isReversedMechanics))
                    {
                        _pictureParts[i].CanvasGroup.DOFade(_isReversedMechanics ? 1 : 0, TWEEN_DURATION);
                        hidingStarted = true;
                    }
                }
                
                StartCoroutine(WaitRoutine(hidingStarted ? TWEEN_DURATION : 0f, onComplete));
            }
            else
            {
                onComplete?.Invoke();
            }
        }
        
        private IEnumerator WaitRoutine(float waitTime, Action onComplete = null)
        {
            yield return new WaitForSeconds(waitTime);
            onComplete?.Invoke();
        }

        public override bool CheckWin()
        {
            // The stage is won when no part still holds its starting value. With zero parts
            // IndexOf finds nothing, so that counts as won.
            return Array.IndexOf(_state.PicturePartsState, _isReversedMechanics ? 1 : 0) == -1;
        }

        public override IEnumerator Skip(bool isChained)
        {
            // Writes the finished value to every part and reports it first, then fades the visuals
            // over the same duration and waits for them before checking for the win.
            for (int i = 0; i < _state.PicturePartsState.Length; i++)
            {
                _state.PicturePartsState[i] = _isReversedMechanics ? 0 : 1;
            }
            
            OnStateUpdate?.Invoke(_state);
            
            for (int i = 0; i < _pictureParts.Length; i++)
            {
                _pictureParts[i].CanvasGroup.DOFade(_isReversedMechanics ? 0 : 1, TWEEN_DURATION);
            }

            yield return new WaitForSeconds(TWEEN_DURATION);
            if (CheckWin())
            {
                SetRaycast(false);
                OnStageCompleted?.Invoke();
            }
        }

        public void ChangeThreadColor(int index)
        {
            // Records the choice, moves the highlight, reports the state and then swaps the thread
            // sprite. The index must be valid for both the focus array and the sprite array.
            _state.CurrentColor = index;
            
            UpdateColorsState();
            
            OnStateUpdate?.Invoke(_state);
            _thread.sprite = _threadSprites[index];

        }

        private void UpdateColorsState()
        {
            for (int i = 0; i < _colorsFocusComponents.Length; i++)
            {
                if (i != _state.CurrentColor)
                {
                    _colorsFocusComponents[i].FocusObject.SetActive(false);
                    _colorsFocusComponents[i].enabled = true;
                }
                else
                {
                    _colorsFocusComponents[_state.CurrentColor].enabled = false;
                    _colorsFocusComponents[_state.CurrentColor].FocusObject.SetActive(true);
                    _colorsFocusComponents[_state.CurrentColor].FocusObject.GetComponent<Image>().color = new Color(1,1,1,1);
                }
            }
        }

        public void OnEmptyZoneClick(MmgMansionownerObject clickedZone, int id)
        {
            // Input stays locked until the chosen step list finishes; both branches unlock in
            // their completion callback.
            LockController.Instance.Lock(this);
            // Example: if this part's win index is 2 and the current colour is 1, the wrong-colour
            // steps play and the state does not change.
            if (_winColorIndexes[id] != _state.CurrentColor)
            {
                _currentPicturePart = clickedZone.CanvasGroup;
                Executor.Execute(_wrongColorSteps, null, () => { LockController.Instance.UnLock(this); });
            }
            else
            {
                // The state changes before the animation, so the reported state already counts
                // this part even though its fade comes later.
                _state.PicturePartsState[id] = _isReversedMechanics ? 0 : 1;
                
                OnStateUpdate?.Invoke(_state);

                ColorPicturePart(clickedZone.CanvasGroup, () =>
                {
                    if (CheckWin())
                    {
                        SetRaycast(false);
                        OnStageCompleted?.Invoke();
                    }
                    LockController.Instance.UnLock(this);
                });
            }
        }

        private void ColorPicturePart(CanvasGroup picturePart, Action callback = null)
        {
            _currentPicturePart = picturePart;
            // Stops further clicks on this part while its steps play.
            picturePart.blocksRaycasts = false;

            Executor.Execute(_correctColorSteps, null, () =>
            {
                callback?.Invoke();
            });
        }

        public void ShowColoredPartAlphaAndResetAnimation()
        {
            LockController.Instance.Lock(this);
            SetAnimationCoords(true);
            // Fades the stored part to its finished alpha. The lock is released at once, not when
            // the fade ends.
            _currentPicturePart.DOFade(_isReversedMechanics ? 0 : 1, TWEEN_DURATION);
            LockController.Instance.UnLock(this);
        }

        public void SetAnimationCoords(bool setZero)
        {
            // True returns the animation object to its parent's origin; false moves it to the
            // stored part's local position.
            _animationObject.localPosition = setZero ? (Vector3)Vector2.zero : _currentPicturePart.transform.localPosition;
        }
    }
}
