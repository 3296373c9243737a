/*
 * Legacy dependency comparing a saved integer against a minimum value.
 */
using System;

namespace DialogueSystem
{
    [Obsolete]
    public class PlayerPrefDependency : Dependency
    {
        public string PlayerPrefKey;
        public int MinValue;

        public override bool CheckDependency()
        {

            // A missing key fails, whatever MinValue is.
            if (SaverAdapter.HasKey(PlayerPrefKey))
            {
                return SaverAdapter.GetInt(PlayerPrefKey) >= MinValue;
            }

            return false;
        }
    }
}
