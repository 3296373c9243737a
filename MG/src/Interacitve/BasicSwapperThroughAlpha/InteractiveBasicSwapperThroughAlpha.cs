/*
 * Runs a swap puzzle where each item stands on one position and the player taps two position
 * buttons to exchange the items on them. State.StatePositions maps item index to position index;
 * it starts as a copy of _defaultState, is changed by OnClickPositionButton, saved, and compared
 * with _winState to detect a win. Visuals are CanvasGroup alphas: each item has one group per
 * position, shown only at its current position, and each button has select, correct and wrong
 * lights. During a swap input is locked until the fades finish, and then the win check runs.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Interactives;
using UnityEngine;
using UnityEngine.UI;

namespace Interacitve.BasicSwapperThroughAlpha
{
    public class InteractiveBasicSwapperThroughAlpha : InteractiveWithState<InteractiveBasicSwapperThroughAlpha.State>
    { 
        [SerializeField] private float _changeTime = .3f;
        
        [Space(10)]
        [SerializeField] private Item[] _items;
        [SerializeField] private PositionButton[] _positionButtons;
        /// <summary>
        /// Item-to-position map used as the starting state; its length sets how many items the
        /// state tracks.
        /// </summary>
        [SerializeField] private int[] _defaultState;
        /// <summary>
        /// Target position for each item, indexed like StatePositions; CheckWin compares the two
        /// element by element.
        /// </summary>
        [SerializeField] private int[] _winState;
        
        /// <summary>
        /// Position index of the first tapped button that is waiting for a partner, or -1 when
        /// nothing is selected.
        /// </summary>
        private int _selectedItem = -1;
        
        public override List<GameObject> GetHintObject()
        {
            return null;
        }

        protected override State GetDefaultState()
        {
            var savedState = new State();
            // A new array is filled from _defaultState, so swaps never write into the serialized
            // default.
            savedState.StatePositions = new int[_defaultState.Length];
            for (int i = 0; i < savedState.StatePositions.Length; i++)
            {
                savedState.StatePositions[i] = _defaultState[i];
            }

            _selectedItem = -1;

            return savedState;
        }

        protected override void LoadState()
        {
            for (int i = 0; i < _positionButtons.Length; i++)
            {
                // Per-iteration copy of the index, so each listener captures its own position
                // instead of the loop's final value.
                var id = i;
                // Clearing first keeps repeated loads from stacking duplicate click handlers.
                _positionButtons[i].Button.onClick.RemoveAllListeners();
                _positionButtons[i].Button.onClick.AddListener(() =>
                {
                    OnClickPositionButton(id);
                });

                if (_positionButtons[i].SelectLights != null)
                {
                    _positionButtons[i].SelectLights.alpha = 0;
                }

                // A state that is already solved leaves every button non-interactive.
                if (CheckWin())
                {
                    _positionButtons[i].Button.interactable = false;
                }
            }
            
            _selectedItem = -1;

            // The loaded layout is shown instantly, without tweens.
            UpdateItemVisible(false);
            UpdatePositionsLights(false);
        }

        protected override bool CheckWin()
        {
            var result = true;
            
            // Returns false at the first item whose position differs from its target; for example
            // {1,0,2} against {0,1,2} fails at item 0.
            for (int i = 0; i < _state.StatePositions.Length; i++)
            {
                if (_state.StatePositions[i] != _winState[i])
                {
                    result = false;
                    break;
                }
            }

            return result;
        }

        protected override void Win()
        {
            for (int i = 0; i < _positionButtons.Length; i++)
            {
                _positionButtons[i].Button.interactable = false;
            }
            
            _winAction.SetActive(true);
        }
        
        /// <summary>
        /// Three cases: with no selection this position is selected, tapping the selected position
        /// again deselects it, and tapping another position swaps the two items on them.
        /// </summary>
        private void OnClickPositionButton(int id)
        {
            
            if (_selectedItem == -1)
            {
                _selectedItem = id;
                if (_positionButtons[id].SelectLights != null)
                {
                    _positionButtons[id].SelectLights.DOFade(1, _changeTime);
                }
            }
            else if (_selectedItem == id)
            {
                _selectedItem = -1;
                if (_positionButtons[id].SelectLights != null)
                {
                    _positionButtons[id].SelectLights.DOFade(0, _changeTime);
                }
            }
            else
            {
                // With StatePositions {2,0,1}, selected 0 and tapped 2, these give items 1 and 0,
                // and the swap makes the state {0,2,1}.
                int firstItemID = GetItemIdOnPosition(_selectedItem);
                int secondItemID = GetItemIdOnPosition(id);

                _state.StatePositions[firstItemID] = id;
                _state.StatePositions[secondItemID] = _selectedItem;

                if (_positionButtons[_selectedItem].SelectLights != null)
                {
                    _positionButtons[_selectedItem].SelectLights.DOFade(0, _changeTime);
                }
                
                // Selection is cleared and the state saved before the animation, so the saved
                // layout already includes the swap.
                _selectedItem = -1;
                SaveState();
                // Input stays locked until the item fades end; unlocking and the win check run in
                // the callback after _changeTime.
                LockController.Instance.Lock(true);
                UpdatePositionsLights(true);
                UpdateItemVisible(true, () =>
                {
                    LockController.Instance.UnLock(true);
                    
                    if (CheckWin())
                    {
                        Win();
                    }
                });
            }
        }

        /// <summary>
        /// Sets each item's per-position group to alpha 1 at the item's current position and 0
        /// elsewhere, instantly or by fading; functionEnd runs at once when instant, or after a
        /// _changeTime timer when animated.
        /// </summary>
        private void UpdateItemVisible(bool isWithAnim, Action functionEnd = null)
        {
            for (int i = 0; i < _items.Length; i++)
            {
                for (int j = 0; j < _items[i].VisibleByState.Length; j++)
                {
                    float alpha = _state.StatePositions[i] == j ? 1 : 0;;

                    if (isWithAnim)
                    {
                        _items[i].VisibleByState[j].DOFade(alpha, _changeTime);
                    }
                    else
                    {
                        _items[i].VisibleByState[j].alpha = alpha;
                    }
                }
            }
            
            if (isWithAnim)
            {
                ProgramAnimationsManager.StartTimer(_changeTime, () =>
                {
                    functionEnd?.Invoke();
                });
            }
            else
            {
                functionEnd?.Invoke();
            }
        }

        /// <summary>
        /// For each position, finds the item on it and shows CorrectLights when the position is
        /// that item's target, otherwise WrongLights, with the other group set to 0.
        /// </summary>
        private void UpdatePositionsLights(bool isWithAnim, Action functionEnd = null)
        {
            for (int i = 0; i < _positionButtons.Length; i++)
            {
                var itemInThisPosition = GetItemIdOnPosition(i);
                var isCorrect = i == _winState[itemInThisPosition];
                var correctAlpha = isCorrect ? 1 : 0;
                var wrongAlpha = isCorrect ? 0 : 1;
                
                if (isWithAnim)
                {
                    if (_positionButtons[i].CorrectLights != null)
                    {
                        _positionButtons[i].CorrectLights.DOFade(correctAlpha, _changeTime);
                    }

                    if (_positionButtons[i].WrongLights != null)
                    {
                        _positionButtons[i].WrongLights.DOFade(wrongAlpha, _changeTime);
                    }
                }
                else
                {
                    if (_positionButtons[i].CorrectLights != null)
                    {
                        _positionButtons[i].CorrectLights.alpha = correctAlpha;
                    }

                    if (_positionButtons[i].WrongLights != null)
                    {
                        _positionButtons[i].WrongLights.alpha = wrongAlpha;
                    }
                }
            }
        }

        /// <summary>
        /// Linear search for the item whose position equals positionID; returns -1 when no item
        /// stands there.
        /// </summary>
        private int GetItemIdOnPosition(int positionID)
        {
            for (int i = 0; i < _items.Length; i++)
            {
                if (_state.StatePositions[i] == positionID)
                {
                    return i;
                }
            }

            return -1;
        }
        
        /// <summary>
        /// Saved puzzle state; StatePositions[i] is the position index of item i.
        /// </summary>
        public class State
        {
            public int[] StatePositions;
        }
        
        [Serializable]
        public class Item
        {
            /// <summary>
            /// One group per position; index j is shown while the item stands on position j.
            /// </summary>
            [SerializeField] private CanvasGroup[] _visibleByState;

            public CanvasGroup[] VisibleByState => _visibleByState;
        }
        
        [Serializable]
        public class PositionButton
        {
            [SerializeField] private Button _button;
            [SerializeField] private CanvasGroup _selectLights;
            [SerializeField] private CanvasGroup _wrongLights;
            [SerializeField] private CanvasGroup _correctLights;

            public Button Button => _button;
            public CanvasGroup SelectLights => _selectLights;
            public CanvasGroup WrongLights => _wrongLights;
            public CanvasGroup CorrectLights => _correctLights;
        }
    }
}
