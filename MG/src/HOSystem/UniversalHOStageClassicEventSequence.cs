/*
 * Runs a hidden-object event that completes when the player has selected all of its objects, and
 * in Strict mode only when they were selected in the set order. Clicks on child objects come in
 * through OnSelectObject, which toggles an object in a selection list that is static and so shared
 * by every sequence. Once an object's selection effects end, CheckCurrentSelectedObjects either
 * waits, clears the whole selection as wrong, or completes the event. Lock, unlock, input and hint
 * queries are passed on to, or gathered from, the child objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace HOSystem
{
    public class UniversalHOStageClassicEventSequence : AUniversalHOStageClassicEvent
    {
        [SerializeField] private SequenceMode _sequenceMode;
        [SerializeField] private UniversalHOStageClassicEventSequenceObject[] _objects;
        /// <summary>
        /// When true, completion waits until every selected object has finished its deselection
        /// effects.
        /// </summary>
        [SerializeField] private bool _isShowDeselectionEffectsAfterComplete = true;

        /// <summary>
        /// The sequence counts as locked if any one of its objects is locked, and the same rule
        /// holds for hidden below.
        /// </summary>
        public override bool IsLocked {
            get {
                for (int i = 0; i < _objects.Length; i++)
                {
                    if (_objects[i].IsLocked) {
                        return true;
                    }
                }

                return false;
            }
        }
        public override bool IsHidden {
            get {
                for (int i = 0; i < _objects.Length; i++)
                {
                    if (_objects[i].IsHidden) {
                        return true;
                    }
                }

                return false;
            }
        }
        public override bool IsAvailableForHint {
            get {
                if (IsCompleted || IsLocked) { return false; }

                // A selection that began in a different sequence makes this one unavailable for
                // hints until that selection is cleared.
                if (_selectedObjects.Count > 0 && !_objects.Contains(_selectedObjects[0])) {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Static, so a selection spans all sequences; this is how a click on another sequence's
        /// object is noticed and reset.
        /// </summary>
        private static List<UniversalHOStageClassicEventSequenceObject> _selectedObjects = new List<UniversalHOStageClassicEventSequenceObject>();

        private enum SequenceMode
        {
            NonStrict,
            Strict
        }

        public override void Init()
        {
            base.Init();

            for (int i = 0; i < _objects.Length; i++)
            {
                _objects[i].Init(this);
            }
        }

        protected override void UpdateInput()
        {
            for (int i = 0; i < _objects.Length; i++)
            {
                _objects[i].UpdateInput();
            }
        }

        /// <summary>
        /// Each child is locked with the sequence itself as the locker, whatever object is passed
        /// in.
        /// </summary>
        public override void Lock(object locker)
        {
            for (int i = 0; i < _objects.Length; i++)
            {
                _objects[i].Lock(this);
            }
        }

        public override void Unlock(object locker)
        {
            for (int i = 0; i < _objects.Length; i++)
            {
                _objects[i].Unlock(this);
            }
        }

        public override UniversalHOHintAction GetHintAction()
        {
            return new UniversalHOHintAction {
                GameObjectsForHint = GetHintGameObjectsForChecking(),
                IsResetHint = true
            };
        }

        /// <summary>
        /// NonStrict hints at every object not yet selected. Strict hints only at the first
        /// unselected object in array order; with objects [A,B,C] and A selected, only B is hinted.
        /// </summary>
        public override List<GameObject> GetHintGameObjectsForChecking()
        {
            List<GameObject> gameObjects = new List<GameObject>();

            if (_sequenceMode == SequenceMode.NonStrict) {
                for (int i = 0; i < _objects.Length; i++)
                {
                    if (!_selectedObjects.Contains(_objects[i])) {
                        gameObjects.Add(_objects[i].gameObject);
                    }
                }
            }
            else if (_sequenceMode == SequenceMode.Strict) {
                for (int i = 0; i < _objects.Length; i++)
                {
                    if (!_selectedObjects.Contains(_objects[i])) {
                        gameObjects.Add(_objects[i].gameObject);
                        break;
                    }
                }
            }

            return gameObjects;
        }

        public override List<AUniversalHOLockedObject> GetUniversalHOLockedObjectsForChecking()
        {
            List<AUniversalHOLockedObject> objects = new List<AUniversalHOLockedObject>();

            for (int i = 0; i < _objects.Length; i++)
            {
                objects.Add(_objects[i]);
            }

            return objects;
        }

        /// <summary>
        /// A second click on an already selected object removes it from the selection.
        /// </summary>
        public void OnSelectObject(UniversalHOStageClassicEventSequenceObject newSelectedObject)
        {
            if (!_selectedObjects.Contains(newSelectedObject)) {
                _selectedObjects.Add(newSelectedObject);
                // The selection is checked only when this object's selection effects report that
                // they have finished.
                newSelectedObject.ShowSelectionEffects(CheckCurrentSelectedObjects);
            }
            else {
                _selectedObjects.Remove(newSelectedObject);
                newSelectedObject.ShowDeselectionEffects(null);
            }
        }

        private void CheckCurrentSelectedObjects()
        {
            int collectCount = 0;
            for (int i = 0; i < _selectedObjects.Count; i++)
            {
                // If any selected object belongs to another sequence, the whole shared selection
                // is cleared, here and elsewhere.
                if (_objects.Contains(_selectedObjects[i])) {
                    collectCount++;
                }
                else {
                    ShowDeselectionEffectsForSelectedObjects(null);
                    return;
                }
            }

            if (_sequenceMode == SequenceMode.NonStrict) {
                if (collectCount == _objects.Length) {
                    CompleteEvent();
                }
            }
            else if (_sequenceMode == SequenceMode.Strict) {
                bool isWrong = false;

                // Every selected object must match the objects array at the same index. With
                // [A,B,C], the selection [A,C] fails at index 1 and is cleared, while [A,B] passes
                // and waits for C.
                for (int i = 0; i < _selectedObjects.Count; i++)
                {
                    if (_selectedObjects[i] != _objects[i]) {
                        isWrong = true;
                        break;
                    }
                }

                if (isWrong) {
                    ShowDeselectionEffectsForSelectedObjects(null);
                }
                else {
                    if (collectCount == _objects.Length) {
                        CompleteEvent();
                    }
                }
            }
        }

        private void CompleteEvent()
        {
            if (_isShowDeselectionEffectsAfterComplete) {
                ShowDeselectionEffectsForSelectedObjects(SetCompletedInRuntime);
            }
            else {
                SetCompletedInRuntime();
            }
        }

        private void ShowDeselectionEffectsForSelectedObjects(Action functionEnd)
        {
            // The countdown makes functionEnd run once, after the last object's deselection
            // effects finish.
            int inProcessCount = _selectedObjects.Count;
            Action functionEndShowDeselectionEffects = () => {
                if (--inProcessCount == 0) {
                    functionEnd?.Invoke();
                }
            };

            for (int i = 0; i < _selectedObjects.Count; i++)
            {
                _selectedObjects[i].ShowDeselectionEffects(functionEndShowDeselectionEffects);
            }

            // The list is cleared straight away while the effects may still be playing; the
            // callbacks rely only on the captured counter and not on the list.
            _selectedObjects.Clear();
        }

        /// <summary>
        /// Removes an object from the shared selection. With animation it plays the deselection
        /// effects; without it, it jumps to their end state through Load.
        /// </summary>
        public static void DeselectInaciveSelectedObject(UniversalHOStageClassicEventSequenceObject sequenceObject, bool isWithAnimation)
        {
            if (_selectedObjects.Contains(sequenceObject)) {
                _selectedObjects.Remove(sequenceObject);

                if (isWithAnimation) {
                    sequenceObject.ShowDeselectionEffects(null);
                }
                else {
                    sequenceObject.LoadDeselectionEffects();
                }
            }
        }
    }
}
