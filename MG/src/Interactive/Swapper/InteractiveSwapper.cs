/*
 * Runs a puzzle in which objects are swapped in pairs until each stands in its own slot. An
 * object's Id is its index in _winOrder, and slot i's position is _winOrder[i]'s local position,
 * captured once in Init. State.ObjectsState[id] gives the slot where that object now stands, and
 * the puzzle is won when ObjectsState[i] == i for every i. The first click selects an object. A
 * second click on another object tweens both into each other's slots, swaps their state entries,
 * saves and checks the win.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using Interactives;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

namespace Interactive.Swapper
{
    public class InteractiveSwapper : InteractiveWithState<InteractiveSwapper.State>
    {
        public class State
        {
            /// <summary>
            /// Indexed by object Id; each value is an index into _coordinates.
            /// </summary>
            public int[] ObjectsState;
        }

        public InteractiveSwapperObject[] _winOrder;
        public InteractiveSwapperObject[] _defaultOrder;

        private bool _wasInited;

        private Vector2[] _coordinates;
        private InteractiveSwapperObject _selectedObject;
        private const float TWEEN_TIME = 0.5f;
        /// <summary>
        /// When a misplaced object is selected, hints the object now standing in its home slot, so
        /// one swap sends it home. Otherwise hints the first misplaced object together with
        /// whatever occupies its slot. Returns null when solved.
        /// </summary>
        public override List<GameObject> GetHintObject()
        {
            //If first element is selected
            //Just highlight position to change
            if (_selectedObject != null && _state.ObjectsState[_selectedObject.Id] != _selectedObject.Id)
            {
                List<GameObject> hintObject = new List<GameObject>();
                hintObject.Add(_winOrder[Array.IndexOf(_state.ObjectsState, _selectedObject.Id)].gameObject);

                return hintObject;
            }

            //In another case highlight wrong objects
            for (int i = 0; i < _state.ObjectsState.Length; i++)
            {
                if (_state.ObjectsState[i] != i)
                {
                    List<GameObject> hintObject = new List<GameObject>();
                    hintObject.Add(_winOrder[i].gameObject);
                    hintObject.Add(_winOrder[Array.IndexOf(_state.ObjectsState, i)].gameObject);

                    return hintObject;
                }
            }

            return null;
        }
        /// <summary>
        /// Maps each object to its position in _defaultOrder. Example: _winOrder [A,B,C] and
        /// _defaultOrder [C,A,B] give [1,2,0], so A starts in slot 1. _defaultOrder must contain
        /// every object, otherwise IndexOf yields -1.
        /// </summary>
        protected override State GetDefaultState()
        {
            State defaultState = new State();
            defaultState.ObjectsState = new int[_winOrder.Length];

            for (int i = 0; i < defaultState.ObjectsState.Length; i++)
            {
                defaultState.ObjectsState[i] = Array.IndexOf(_defaultOrder, _winOrder[i]);
            }

            return defaultState;
        }

        /// <summary>
        /// Slot positions are read from the scene only once; reading them again after objects have
        /// moved would scramble the slot map. _wasInited guards this.
        /// </summary>
        private void Init()
        {
            _coordinates = new Vector2[_winOrder.Length];
            for (int i = 0; i < _coordinates.Length; i++)
            {
                _coordinates[i] = _winOrder[i].transform.localPosition;
                _winOrder[i].Init(this, i);
            }

            _wasInited = true;
        }

        protected override void LoadState()
        {
            if (!_wasInited)
            {
                Init();
            }
            // Any selection from before the reload is dropped.
            _selectedObject = null;

            bool isWin = CheckWin();

            for (int i = 0; i < _winOrder.Length; i++)
            {
                _winOrder[i].transform.localPosition = _coordinates[_state.ObjectsState[i]];
                // Raycasts stay off when the loaded state is already solved, so the pieces cannot
                // be clicked.
                _winOrder[i].SetRaycast(isWin == false);
            }
        }

        public void OnObjectClick(InteractiveSwapperObject clickedObject)
        {
            // Taken on every click. The first two branches release it at once; a swap holds it
            // until the tween finishes, which blocks further clicks mid-move.
            LockController.Instance.Lock(this);
            if (_selectedObject == null)
            {
                _selectedObject = clickedObject;
                _selectedObject.SetFocusObject(false);
                LockController.Instance.UnLock(this);
            }
            else if (_selectedObject == clickedObject)
            {
                _selectedObject = null;
                clickedObject.SetFocusObject(true);
                LockController.Instance.UnLock(this);
            }
            else
            {
                _selectedObject.SetFocusObject(true);
                // Both moving pieces are raised to the top of the sibling order so they draw above
                // the others while crossing.
                clickedObject.transform.SetAsLastSibling();
                _selectedObject.transform.SetAsLastSibling();

                clickedObject.transform.DOLocalMove(_coordinates[_state.ObjectsState[_selectedObject.Id]], TWEEN_TIME);
                _selectedObject.transform.DOLocalMove(_coordinates[_state.ObjectsState[clickedObject.Id]], TWEEN_TIME).OnComplete(() =>
                {
                    // State is swapped only after the tween completes, so it always matches where
                    // the pieces finally stand.
                    int selectedObjectState = _state.ObjectsState[_selectedObject.Id];
                    _state.ObjectsState[_selectedObject.Id] = _state.ObjectsState[clickedObject.Id];
                    _state.ObjectsState[clickedObject.Id] = selectedObjectState;

                    SaveState();
                    _selectedObject = null;
                    LockController.Instance.UnLock(this);

                    if (CheckWin())
                    {
                        Win();
                    }
                });
            }
        }

        /// <summary>
        /// Clears a pending selection and hides its highlight before the base handling runs.
        /// </summary>
        protected override void OnDisable()
        {
            if (_selectedObject != null)
            {
                _selectedObject.SetFocusObject(true);
                _selectedObject = null;
            }
            base.OnDisable();
        }

        protected override bool CheckWin()
        {
            for (int i = 0; i < _state.ObjectsState.Length; i++)
            {
                if (_state.ObjectsState[i] != i)
                {
                    return false;
                }
            }

            return true;
        }

        protected override void Win()
        {
            foreach (InteractiveSwapperObject interactiveObject in _winOrder)
            {
                interactiveObject.SetRaycast(false);
            }

            _winAction.SetActive(true);
        }
    }
}
