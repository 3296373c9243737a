/*
 * Legacy dependency that passes when the named event is done at the given location.
 */
using System;

namespace DialogueSystem
{
    [Obsolete]
    public class IsEventDoneDependency : Dependency
    {
        public string EventName;
        public string LocationName;

        public override bool CheckDependency()
        {

            // An empty or null EventName fails without asking PlayerInfo.
            if (!string.IsNullOrEmpty(EventName))
            {
                if (PlayerInfo.Instance.IsEventDone(LocationName, EventName))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
