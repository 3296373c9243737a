/*
 * Base for a single condition that a dialogue answer checks through CheckDependency.
 */
using System;

#pragma warning disable 0219

namespace DialogueSystem.Data.Nodes.Dependencies
{
    [Serializable]
    public abstract class ADependency
    {
        public abstract bool CheckDependency();
    }
}
