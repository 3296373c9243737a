/*
 * Runs a gaze puzzle as an ordered list of turns, with the saved state holding only the index of
 * the current turn. Loading subscribes one click handler to the click objects of every turn, then
 * enables only the current turn's objects. A click on the current turn's correct object saves the
 * next turn index, disables the finished turn's objects and enables the next ones. Any other click
 * marks the object wrong and runs the wrong-click steps. The puzzle is won once the turn index
 * reaches the number of turns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Interactives;
using UnityEngine;

namespace InteractivesLibrary.InteractiveGaze.Scripts
{
    [Serializable]
    public class InteractiveGazeTurn
    {
        public List<InteractiveGazeClickObject> ClickObjects;
        /// <summary>
        /// Compared by reference with the clicked object in CheckClick to decide whether the turn
        /// is passed.
        /// </summary>
        public InteractiveGazeClickObject CorrectObject;
    }

    public class InteractiveGaze : InteractiveWithState<InteractiveGaze.State>
    {
        public class State
        {
            public int CurrentTurn;
        }

        [SerializeField] private List<InteractiveGazeTurn> _turns;
        [SerializeField] private List<ActionStep> _wrongClickSteps;

        private List<InteractiveGazeClickObject> _clickObjects;

        /// <summary>
        /// Uses CurrentTurn directly as the index, so it expects at least one unfinished turn.
        /// </summary>
        public override List<GameObject> GetHintObject()
        {
            var objects = new List<GameObject>();
            objects.Add(_turns[_state.CurrentTurn].CorrectObject.gameObject);

            return objects;
        }

        protected override State GetDefaultState()
        {
            return new State();
        }

        protected override void LoadState()
        {
            // An already finished puzzle subscribes nothing and enables nothing; Win is not called
            // again here.
            if (CheckWin())
                return;

            // Every turn's objects share the CheckClick handler, so later turns need no further
            // subscriptions when they become active.
            foreach (var clickObject in _turns.SelectMany(turn => turn.ClickObjects))
            {
                clickObject.OnClick += CheckClick;
            }

            foreach (var clickObject in _turns[_state.CurrentTurn].ClickObjects)
            {
                clickObject.SetClickObjectState(true);
            }
        }

        protected override bool CheckWin()
        {
            // CurrentTurn counts finished turns; with 3 turns it runs from 0 to 3, and 3 means
            // every turn is done.
            return _state.CurrentTurn == _turns.Count;
        }

        protected override void Win()
        {
            _winAction.SetActive(true);
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            foreach (var clickObject in _turns.SelectMany(turn => turn.ClickObjects))
            {
                clickObject.OnClick -= CheckClick;
            }
        }

        private void OnDestroy()
        {
            foreach (var clickObject in _turns.SelectMany(turn => turn.ClickObjects))
            {
                clickObject.OnClick -= CheckClick;
            }
        }

        private void CheckClick(InteractiveGazeClickObject clickObject)
        {
            // The clicked object's own steps run on every click, right or wrong, before the result
            // is checked.
            Executor.Execute(clickObject.GetActionSteps, gameObject);

            if (clickObject == _turns[_state.CurrentTurn].CorrectObject)
            {
                StartNextTurn();
                return;
            }

            clickObject.SetWrongImage();

            // An empty wrong-click list is skipped instead of being passed to the executor.
            if (_wrongClickSteps.Count != 0)
                Executor.Execute(_wrongClickSteps, gameObject);
        }

        private void StartNextTurn()
        {
            // The new index is saved before any visual change, so a reload resumes at the next
            // turn.
            _state.CurrentTurn += 1;
            SaveState();

            // CurrentTurn - 1 is the turn that was just finished.
            foreach (var clickObject in _turns[_state.CurrentTurn - 1].ClickObjects)
            {
                clickObject.SetClickObjectState(false);
            }

            // With 3 turns, the third correct click raises CurrentTurn to 3, so Win runs and the
            // return stops the next line from indexing past the list.
            if (_state.CurrentTurn == _turns.Count)
            {
                Win();
                return;
            }

            foreach (var clickObject in _turns[_state.CurrentTurn].ClickObjects)
            {
                clickObject.SetClickObjectState(true);
            }
        }
    }
}
