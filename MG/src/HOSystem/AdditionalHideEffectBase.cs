/*
 * Contract for a serializable hide effect: play it with two completion callbacks, or jump to its
 * end state.
 */
using System;
using UnityEngine;

namespace HOSystem
{
    [Serializable]
    public abstract class AdditionalHideEffectBase
    {
        public abstract void ShowEffect(Action endFunction, Action fullyEndFunction);

        public abstract void SetLastState();
    }
}
