/*
 * Serializable container for an ordered list of ActionStep entries.
 */
using System.Collections.Generic;

namespace MG.Defense
{

    [System.Serializable]
    public class StageWinSteps
    {
        public List<ActionStep> Steps;
    }
}
