/*
 * Runs a serialized list of ActionSteps through Executor as a hide effect. Playing hands Executor
 * a callback that invokes endFunction and then fullyEndFunction, while SetLastState passes the
 * same list to Executor.Load.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HOSystem
{
    public class AdditionalHideEffectExecuteSteps : AdditionalHideEffectBase
    {
        [SerializeField] private List<ActionStep> _actionSteps;

        public List<ActionStep> ActionSteps
        {
            get => _actionSteps;
            set => _actionSteps = value;
        }
        
        public override void ShowEffect(Action endFunction, Action fullyEndFunction)
        {
            Executor.Execute(_actionSteps, null, () =>
            {
                endFunction?.Invoke();
                fullyEndFunction?.Invoke();
            });
        }

        public override void SetLastState()
        {
            Executor.Load(_actionSteps, null);
        }
    }
}
