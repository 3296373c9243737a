/*
 * Asks PlayerInfo whether the named event at LocationName is done. A null or empty EventName fails
 * without asking.
 */
using System;
using Galrelio.UIElements;

namespace DialogueSystem.Data.Nodes.Dependencies
{
    [Serializable]
    [GenericObjectName("Is Event Done")]
    public class DependencyIsEventDone : ADependency
    {
        public string EventName;
        public string LocationName;

        public override bool CheckDependency()
        {
            if (string.IsNullOrEmpty(EventName))
                return false;

            return PlayerInfo.Instance.IsEventDone(LocationName, EventName);
        }
    }
}
