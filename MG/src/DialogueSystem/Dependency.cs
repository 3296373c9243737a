using System;

namespace DialogueSystem
{
    /// <summary>
    /// Base for node conditions; a node with UseDependency set is skipped when a check fails.
    /// </summary>
    [Obsolete]
    public abstract class Dependency
    {
        public abstract bool CheckDependency();
    }
}
