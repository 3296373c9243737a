using UnityEngine;

namespace Raldator.MergeDice
{
    /// <summary>
    /// How one die level looks.
    /// </summary>
    [System.Serializable]
    public class DiceLevel
    {
        public Color Color;
    }
}
