/*
 * Runs a swap puzzle in which elements of the same category trade places until each one sits in
 * its solved slot. Init gives every element its category and index, records the scene positions of
 * the solved order as slot coordinates, and derives the starting arrangement. The state maps each
 * element index to the slot that element occupies. Clicks arrive from MgCrestPuzzle through
 * OnPuzzleClick, which selects, deselects or swaps two elements, tweens them, writes the swap into
 * the state and reports updates and completion through the events. UpdateState, reset, skip and
 * the win check all read the same slot coordinates, so Init must run before any of them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using MG.Base;
using UnityEngine;

namespace MG.Crest
{
    public class MgCrestStage : AMgStageController<MgCrestStage.State>
    {
        /// <summary>
        /// Shared duration in seconds for every move tween, and for the waits in the reset and skip
        /// coroutines that must outlast those tweens.
        /// </summary>
        private const float TWEEN_TIME = 0.5f;
        public class State : IMgStageState
        {
            /// <summary>
            /// Puzzles[type][id] is the slot index that currently holds element id of that
            /// category; an element is solved when this value equals its own id.
            /// </summary>
            public List<int>[] Puzzles = null;
        }

        /// <summary>
        /// Element picked by the first click and waiting for a partner; null when nothing is
        /// selected.
        /// </summary>
        private MgCrestPuzzle _selectedPuzzle = null;
        /// <summary>
        /// Per category, entry k is the local position of slot k, taken from WinOrder[k] at Init,
        /// so slot k is where element k belongs when solved.
        /// </summary>
        private List<Vector2>[] _coordinates;
        /// <summary>
        /// _defaultState[type][id] holds the DefaultOrder index of WinOrder[id], which is the slot
        /// that element starts in.
        /// </summary>
        private List<int>[] _defaultState; //The idea here is to have a matrix that denotes the position of problem elements and to compare it to default state, where problem elements are in default positions

        [SerializeField]
        private AudioClip _swapObjectsAudio;

        [SerializeField]
        private AudioClip _clickObjectAudio;

        [SerializeField]
        private PuzzleType[] _puzzleTypes;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageFailed = () => { };
        public override event Action OnStageCompleted;


        /*
        *  Initialize the minigame state.
        */
        public override void Init()
        {
            // Ids follow WinOrder indices, so an element's Id is also the slot it must reach for
            // CheckWin to pass.
            for (int j = 0; j < _puzzleTypes.Length; j++)
                for (int i = 0; i < _puzzleTypes[j].WinOrder.Length; i++)
                {
                    _puzzleTypes[j].WinOrder[i].Init(j, i, this);
                }
            _coordinates = new List<Vector2>[_puzzleTypes.Length];
            for (int i = 0; i < _coordinates.Length; i++)//Save default positions of puzzle elements
            {
                _coordinates[i] = new List<Vector2>();
                for (int j = 0; j < _puzzleTypes[i].WinOrder.Length; j++)
                {
                    _coordinates[i].Add(_puzzleTypes[i].WinOrder[j].transform.localPosition);
                }
            }
            _defaultState = new List<int>[_puzzleTypes.Length];
            for (int i = 0; i < _puzzleTypes.Length; i++)
            {
                _defaultState[i] = new List<int>();
                for (int j = 0; j < _puzzleTypes[i].DefaultOrder.Length; j++)
                {
                    // Example: DefaultOrder [B, A] and WinOrder [A, B] give [1, 0], which places A
                    // in B's solved slot and B in A's. The loop reads WinOrder[j] for each
                    // DefaultOrder index, so both arrays must list the same elements.
                    _defaultState[i].Add(Array.IndexOf(_puzzleTypes[i].DefaultOrder, _puzzleTypes[i].WinOrder[j]));
                }
            }
        }

        /*
         *  Set default minigames state.
         */
        public override IMgStageState GetDefaultState()
        {
            // Each list is copied, so swaps on the returned state never alter _defaultState, which
            // the reset check compares against.
            return new State()
            {
                Puzzles = _defaultState.Select(l => new List<int>(l)).ToArray() //Default state of matrix that denotes which puzzle element should be in each of the places
            };
        }

        /*
         *  Update the minigames state.
         */
        public override void UpdateState(State state)
        {
            _state = state;
            // Selection is cleared and every element jumps to its slot without tweening, so the
            // scene matches the given state at once.
            _selectedPuzzle = null;
            for (int i = 0; i < _puzzleTypes.Length; i++)
            {
                for (int j = 0; j < _puzzleTypes[i].WinOrder.Length; j++)
                {
                    _puzzleTypes[i].WinOrder[j].transform.localPosition = _coordinates[i][_state.Puzzles[i][j]];
                }
            }
        }

        /*
         *  Set minigames visible for reset.
         */
        public override void SetVisibleForReset(bool isVisible, Action onComplete = null)
        {
            // Returns true as soon as any element's slot differs from its starting slot; when the
            // states are equal, hiding finishes at once without animation.
            bool IsResetNeeded()
            {
                for (int i = 0; i < _state.Puzzles.Length; i++)
                {
                    for (int j = 0; j < _state.Puzzles[i].Count; j++)
                    {
                        if (_state.Puzzles[i][j] != _defaultState[i][j])
                            return true;
                    }
                }
                return false;
            }

            if (!isVisible)
            {
                UnfocusSelection();
                if (!IsResetNeeded())
                {
                    onComplete?.Invoke();
                    return;
                }
                // Moving DefaultOrder[j] to slot j puts each element back in its starting slot,
                // which is the same layout that _defaultState describes.
                AudioSystem.Instance.PlayEffectSound(_swapObjectsAudio);
                for (int i = 0; i < _puzzleTypes.Length; i++)
                {
                    for (int j = 0; j < _puzzleTypes[i].DefaultOrder.Length; j++)
                    {
                        _puzzleTypes[i].DefaultOrder[j].transform.DOLocalMove(_coordinates[i][j], TWEEN_TIME);
                    }
                }
                // The callback fires only after the tween time has passed, so callers see the
                // reset as finished once the elements have arrived.
                StartCoroutine(WaitForReset(onComplete));
            }
            else
            {
                // Showing needs no animation, so the callback runs straight away.
                onComplete?.Invoke();
            }
        }
        /*
         * Wait for reset to complete in current minigame
         */
        private IEnumerator WaitForReset(Action onComplete)
        {
            yield return new WaitForSeconds(TWEEN_TIME);
            onComplete?.Invoke();
        }

        /*
         * Check if puzzle is solved
         */
        public override bool CheckWin()
        {
            for(int i = 0; i < _state.Puzzles.Length; i++)
            {
                for(int j = 0; j < _state.Puzzles[i].Count; j++)
                {
                    // Solved means that, in every category, each element index equals its slot
                    // index.
                    if (_state.Puzzles[i][j] != j)
                        return false;
                }
            }
            return true;
        }

        /*
        *  Skip the minigame.
        */
        public override IEnumerator Skip(bool isChained)
        {
            //Actually solve the puzzle
            AudioSystem.Instance.PlayEffectSound(_swapObjectsAudio);

            for (int i = 0; i < _state.Puzzles.Length; i++)
            {
                for (int j = 0; j < _state.Puzzles[i].Count; j++)
                {
                    // The state is written as solved at once while the tweens run, and
                    // OnStateUpdate is raised before the wait, so listeners get the final state.
                    _state.Puzzles[i][j] = j;
                    _puzzleTypes[i].WinOrder[j].transform.DOLocalMove(_coordinates[i][j], TWEEN_TIME);
                }

            }
            OnStateUpdate?.Invoke(_state);
            UnfocusSelection();
            yield return new WaitForSeconds(TWEEN_TIME);
            // The win event is raised only after the tweens have had time to finish.
            if (CheckWin()) OnStageCompleted?.Invoke();
        }
        
        /*
        *  Process customer action.
        */
        public void OnPuzzleClick(MgCrestPuzzle clickedPuzzle)
        {
            // Input stays locked for the whole click. Three branches unlock right away, but a swap
            // unlocks only when its tween completes, so no further click can start during the
            // animation.
            LockController.Instance.Lock(this);
            if (_selectedPuzzle == null)
            {
                AudioSystem.Instance.PlayEffectSound(_clickObjectAudio);
                _selectedPuzzle = clickedPuzzle;
                SetFocusObject(_selectedPuzzle.Peh, false); //Switching from default state to selected state
                LockController.Instance.UnLock(this);
            }
            else if (_selectedPuzzle == clickedPuzzle)
            {
                AudioSystem.Instance.PlayEffectSound(_clickObjectAudio);
                _selectedPuzzle = null;
                SetFocusObject(clickedPuzzle.Peh, true); //Switching from selected state to default state
                LockController.Instance.UnLock(this);
            }
            else if (clickedPuzzle.Type != _selectedPuzzle.Type)
            {
                AudioSystem.Instance.PlayEffectSound(_clickObjectAudio);
                SetFocusObject(_selectedPuzzle.Peh, true); //Switching from selected state to default state
                _selectedPuzzle = clickedPuzzle;
                SetFocusObject(_selectedPuzzle.Peh, false);
                LockController.Instance.UnLock(this);
            }
            else
            {
                SetFocusObject(_selectedPuzzle.Peh, true); //Switching from selected state to default state

                AudioSystem.Instance.PlayEffectSound(_swapObjectsAudio);

                //Executing swapping animation
                int type = clickedPuzzle.Type;
                // Both moving elements are raised to the end of the sibling list so they draw
                // above the others while crossing; the selected one ends up last.
                clickedPuzzle.transform.SetAsLastSibling();
                _selectedPuzzle.transform.SetAsLastSibling();
                // Each element tweens to the slot the other one holds now. Example: with
                // Puzzles[type] = [1, 0], selected Id 0 and clicked Id 1, the clicked element goes
                // to slot 1's position and the selected one to slot 0's. After the swap the list
                // is [0, 1], which CheckWin accepts.
                clickedPuzzle.transform.DOLocalMove(_coordinates[type][_state.Puzzles[type][_selectedPuzzle.Id]], TWEEN_TIME);

                //Wait for animation to complete before swapping visual elements
                _selectedPuzzle.transform.DOLocalMove(_coordinates[type][_state.Puzzles[type][clickedPuzzle.Id]], TWEEN_TIME).OnComplete(() => {
                    // The state swap happens only when the selected element's tween ends; both
                    // tweens share TWEEN_TIME, so both elements have arrived by then.
                    int clickedValue = _state.Puzzles[type][clickedPuzzle.Id];
                    int selectedValue = _state.Puzzles[type][_selectedPuzzle.Id];
                    _state.Puzzles[type][_selectedPuzzle.Id] = clickedValue;
                    _state.Puzzles[type][clickedPuzzle.Id] = selectedValue;
                    OnStateUpdate?.Invoke(_state);
                    // Selection is cleared here rather than before the tween because this callback
                    // still reads _selectedPuzzle.Id above.
                    _selectedPuzzle = null;//End swap and purge states
                    LockController.Instance.UnLock(this);
                    if (CheckWin()) OnStageCompleted?.Invoke();  
                });
            }
        }

        /*
        *  Change PEH focus state of a puzzle element.
        */
        private void SetFocusObject(PointerEnterHandler peh, bool newState)
        {
            GameObject currentPointerObject;
            // The element's first child serves as its highlight image.
            currentPointerObject = peh.transform.GetChild(0).gameObject;
            // A value of true restores the unselected look: the highlight is made transparent,
            // hidden and handed to the PointerEnterHandler as its FocusObject.
            if (newState)
            {
                currentPointerObject.GetComponent<UnityEngine.UI.Image>().color = new Color(1, 1, 1, 0);
                peh.FocusObject = currentPointerObject;
                currentPointerObject.SetActive(false);
            }
            else
            {
                // Selected look: the highlight is made opaque and shown, and it is detached from
                // the handler by clearing FocusObject while the element stays selected.
                currentPointerObject.GetComponent<UnityEngine.UI.Image>().color = new Color(1, 1, 1, 1);
                currentPointerObject.SetActive(true);
                peh.FocusObject = null;
            }
        }

        /*
         *  Deselect currently selected element.
         */
        private void UnfocusSelection()
        {
            if (_selectedPuzzle != null)
            {
                SetFocusObject(_selectedPuzzle.Peh, true);
                _selectedPuzzle = null;
            }
        }
        /*
         *  Reset selection when this minigame is unloaded.
         */
        private void OnDisable()
        {
            // Clears the highlight so the stage does not still show an element as selected when it
            // is enabled again.
            UnfocusSelection();
        }
        [Serializable]
        public class PuzzleType
        {
            /// <summary>
            /// WinOrder lists the elements in solved order, and its indices give their Ids and slot
            /// numbers. DefaultOrder lists the same elements in the order of the slots they start
            /// in.
            /// </summary>
            public MgCrestPuzzle[] WinOrder;
            public MgCrestPuzzle[] DefaultOrder;
        }
    }
}
