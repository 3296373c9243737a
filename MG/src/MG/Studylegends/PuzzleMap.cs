/*
 * Ends a puzzle stage once all of its dependency conditions are done. Init collects the ICondition
 * components from the serialized objects, initializes each one and subscribes TryEndEvent to its
 * OnComplete, so Init must run before any dependency finishes. When the last one completes, the
 * map marks itself done, runs its action steps through Executor.Execute and only then raises its
 * own OnComplete, which lets maps chain. Setting State instead applies steps at once through
 * Executor.Load and raises no event.
 */
using System;
using System.Collections.Generic;
using MG.Base;
using UnityEngine;

namespace MG.Studylegends
{
    /// <summary>
    /// Finishes once every dependency is done, then runs its steps and reports completion.
    /// </summary>
    public class PuzzleMap : MonoBehaviour, ICondition
    {
        public event Action<ICondition> OnComplete;
        private bool _state;
        public bool State
        {
            get => _state;
            set
            {
                _state = value;
                // True applies _steps and false applies _resetSteps, each through Load.
                if (_state)
                {
                    if (_steps.Count > 0)
                    {
                        Executor.Load(_steps);
                    }
                }
                else
                {
                    if (_resetSteps.Count > 0)
                    {
                        Executor.Load(_resetSteps);
                    }
                }
            }
        }
        [SerializeField] private List<MonoBehaviour> _dependenciesObject = new List<MonoBehaviour>();
        [SerializeField] private List<ActionStep> _steps = new List<ActionStep>();
        [SerializeField] private List<ActionStep> _resetSteps = new List<ActionStep>();
        private List<ICondition> _dependencies = new List<ICondition>();

        public void Init()
        {
            foreach (var monoBehaviour in _dependenciesObject)
            {
                // Objects without an ICondition component are left out of the dependency list.
                if (monoBehaviour.TryGetComponent(out ICondition condition))
                {
                    _dependencies.Add(condition);
                }
            }

            foreach (var condition in _dependencies)
            {
                condition.Init();
                // The completed argument passed in is ignored, because TryEndEvent checks the
                // State of every dependency.
                condition.OnComplete += TryEndEvent;
            }
        }

        public void SetInput(bool state)
        {
        }

        public void Skip(Action onComplete = null)
        {
            // Only the field is set, so reset steps are not loaded. The caller's callback replaces
            // OnComplete, so listeners are not notified.
            _state = true;
            if (_steps.Count > 0)
            {
                Executor.Execute(_steps, gameObject, onComplete);
            }
            else
            {
                onComplete?.Invoke();
            }
        }
        
        private void TryEndEvent(ICondition completed)
        {
            // Runs after any dependency finishes and ends the map only when none are still
            // unfinished; an empty list ends it on the first call.
            if (!_state && _dependencies.Find(x => !x.State) == null)
            {
                // This is set before the steps start, so a later dependency completion during
                // Execute cannot run them a second time.
                _state = true;
                if (_steps.Count > 0)
                {
                    Executor.Execute(_steps, gameObject, () => { OnComplete?.Invoke(this); });
                }
                else
                {
                    OnComplete?.Invoke(this);
                }
            }
        }
    }
}
