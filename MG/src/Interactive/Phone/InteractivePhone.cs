/*
 * Runs an ordered click puzzle in which _winObjectsToClick must be clicked in sequence, with
 * State.NextObjectIndexToClick counting how many were clicked correctly. A correct click runs the
 * object's click steps, and the callback passed to Executor.Execute then advances and saves the
 * index. Any other click resets the index to 0 and runs reset steps for the previously correct
 * objects in reverse. LoadState replays the click steps of objects already done through
 * Executor.Load and enables raycasts on all objects only while the puzzle is unsolved.
 */
using Interactives;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Interactive.Phone
{
    public class InteractivePhone : InteractiveWithState<InteractivePhone.State>
    {
        public class State
        {
            /// <summary>
            /// Number of winning objects clicked in order; the puzzle is solved when it equals
            /// _winObjectsToClick.Length.
            /// </summary>
            public int NextObjectIndexToClick;
        }

        [SerializeField] private InteractivePhoneClickObj[] _allObjectsToClick;
        [SerializeField] private InteractivePhoneClickObj[] _winObjectsToClick;

        public override List<GameObject> GetHintObject()
        {
            List<GameObject> stateObjToClick = new List<GameObject>();
            // Points the hint at the next object in the sequence.
            stateObjToClick.Add(_winObjectsToClick[_state.NextObjectIndexToClick].gameObject);
            return stateObjToClick;
        }

        protected override State GetDefaultState()
        {
            State defaultState = new State();
            defaultState.NextObjectIndexToClick = 0;
            return defaultState;
        }

        protected override void LoadState()
        {
            bool finded = CheckWin();

            for (int i = 0; i < _state.NextObjectIndexToClick; i++)
            {
                // Restores objects already clicked; for example, with index 2 the click steps of
                // winning objects 0 and 1 are loaded.
                Executor.Load(_winObjectsToClick[i].OnClickSteps);
            }

            foreach (var objToClick in _allObjectsToClick)
            {
                objToClick.SetRaycast(!finded);
            }
        }

        protected override bool CheckWin()
        {
            return _state.NextObjectIndexToClick == _winObjectsToClick.Length;
        }

        protected override void Win()
        {
            foreach (var objToClick in _allObjectsToClick)
            {
                objToClick.SetRaycast(false);
            }
            _winAction.SetActive(true);
        }

        public void OnObjectClick(InteractivePhoneClickObj clickedObj)
        {
            int clickedObjIndex = Array.IndexOf(_allObjectsToClick, clickedObj);
            // A click is correct only when the object is the next expected one. A winning object
            // clicked out of turn goes to the second branch and runs its wrong-order steps, and
            // any other object goes to the third branch.
            if (_allObjectsToClick[clickedObjIndex] == _winObjectsToClick[_state.NextObjectIndexToClick])
            {
                Executor.Execute(
                    _allObjectsToClick[clickedObjIndex].OnClickSteps,
                    null, 
                    () => 
                    {
                        _state.NextObjectIndexToClick++;
                        SaveState();
                        if (CheckWin())
                            Win();
                    });
            }
            else if (Array.Exists(_winObjectsToClick, o => o == clickedObj))
            {
                Executor.Execute(
                    _allObjectsToClick[clickedObjIndex].OnWrongOrderClickSteps,
                    null, 
                    () => 
                    {
                        // Index of the last correct object, or -1 when none was clicked yet, in
                        // which case ResetRoutine does nothing.
                        int previousIndex = _state.NextObjectIndexToClick - 1;
                        _state.NextObjectIndexToClick = 0;
                        SaveState();
                        StartCoroutine(ResetRoutine(previousIndex, clickedObj));
                    });
            }
            else
            {
                Executor.Execute(
                    _allObjectsToClick[clickedObjIndex].OnClickSteps,
                    null, 
                    () => 
                    {
                        int previousIndex = _state.NextObjectIndexToClick - 1;
                        _state.NextObjectIndexToClick = 0;
                        SaveState();
                        StartCoroutine(ResetRoutine(previousIndex, clickedObj));
                    });
            }
        }
        
        /// <summary>
        /// Runs reset steps from index down to 0, yielding the result of each Executor.Execute
        /// call, and skips the clicked object. Example: after objects 0, 1 and 2 were clicked
        /// correctly and a wrong one is clicked, indices 2, 1 and 0 are reset in that order.
        /// </summary>
        private IEnumerator ResetRoutine(int index, InteractivePhoneClickObj clickedObj)
        {
            while (index > -1)
            {
                if (clickedObj != _winObjectsToClick[index])
                    yield return Executor.Execute(_winObjectsToClick[index].ResetSteps, null, null);
                index--;
            }
        }
    }
}
