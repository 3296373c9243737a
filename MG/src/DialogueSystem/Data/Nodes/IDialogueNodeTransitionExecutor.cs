using System.Collections.Generic;
using UnityEngine;

namespace DialogueSystem.Data.Nodes
{
    /// <summary>
    /// A node transition executor seen without its data type, as DialogueManager asks it for the
    /// hint and tutorial targets of the current node and tells it about a skip.
    /// </summary>
    public interface IDialogueNodeTransitionExecutor
    {
        GameObject GetHintTarget();

        IEnumerable<GameObject> GetTutorialTargets();

        void OnNodeSkipped();
    }
}
