using System;
using System.Collections.Generic;
using UnityEngine;

namespace HintSystem
{
    /// <summary>
    /// A hint set by a mini-game for its scene: the targets to show there and, optionally, whether
    /// using the hint discharges it.
    /// </summary>
    public struct CustomHint
    {
        public string Scene;
        public Func<List<GameObject>> GetHintTargetFunc;
        public Func<bool> ShouldHintDischarge;
    }
}
