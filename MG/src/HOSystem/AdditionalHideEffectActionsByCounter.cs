/*
 * Advances an HOActionsByCounter as a hide effect. Playing passes a callback that fires
 * endFunction and then fullyEndFunction, while SetLastState only bumps the count through
 * IncrementCountInLoad.
 */
using System;
using UnityEngine;

namespace HOSystem
{
    public class AdditionalHideEffectActionsByCounter : AdditionalHideEffectBase
    {
        [SerializeField]
        private HOActionsByCounter hOActionsByCounter;

        public override void ShowEffect(Action endFunction, Action fullyEndFunction)
        {
            this.hOActionsByCounter.IncrementCount(
                () =>
                {
                    endFunction?.Invoke();
                    fullyEndFunction?.Invoke();
                });
        }

        public override void SetLastState()
        {
            this.hOActionsByCounter.IncrementCountInLoad();
        }
    }
}
