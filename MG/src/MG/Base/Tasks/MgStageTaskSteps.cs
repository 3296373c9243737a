/*
 * Runs a list of action steps as one stage task through Executor.Execute, optionally holding the
 * lock until the whole list completes. Load hands the list to Executor.Load for the end state.
 * Kill does nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MG.Base.Tasks
{
    [Serializable]
    public class MgStageTaskSteps : AMgStageTask
    {
        [SerializeField] private bool _needLock = true;
        
        [SerializeField] private List<ActionStep> _steps;

        public override void Init()
        {
        }

        public override void Execute(Action onComplete)
        {
            if (_needLock)
            {
                LockController.Instance.Lock(this);
            }

            // The lock is released inside the completion callback, before onComplete. This way the
            // next task starts unlocked.
            Executor.Execute(_steps, null, () =>
            {
                if (_needLock)
                {
                    LockController.Instance.UnLock(this);
                }
                
                onComplete?.Invoke();
            });
        }

        public override void Load()
        {
            Executor.Load(_steps, null);
        }

        public override void Kill()
        {
        }
    }
}
