/*
 * Holds a serialized list of action steps and passes it, with this component's game object, to the
 * Executor when asked.
 */
using System.Collections.Generic;
using UnityEngine;

namespace HOSystem
{
    public class HOMarkActionSteps : MonoBehaviour
    {
        [SerializeField]
        List<ActionStep> _actionSteps;
        public List<ActionStep> ActionSteps { get => _actionSteps; set => _actionSteps = value; }

        public virtual void ExecuteActionSteps()
        {
            Executor.Execute(ActionSteps, gameObject, null);
        }
    }
}
