/*
 * Moves `StarGameObject` from where it is to `TargetPoint` over one second, then fires
 * `endFunction` and `fullyEndFunction` back to back. `SetLastState` jumps straight to the end
 * result.
 */
using System;
using UnityEngine;

namespace HOSystem
{
    public class AdditionalHideEffectFlyStar : AdditionalHideEffectBase
    {
        #region Fields

        public Transform StarGameObject;

        public Transform TargetPoint;

        #endregion Fields

        #region AdditionalHideEffectBase

        public override void ShowEffect(Action endFunction, Action fullyEndFunction)
        {
            StarGameObject.gameObject.SetActive(true);

            // The start position is sampled when the call is made, so the flight begins from
            // wherever the star currently sits.
            ProgramAnimationsManager.AnimatePosition(StarGameObject, StarGameObject.position, TargetPoint.position, 1f,
                () =>
                {
                    endFunction?.Invoke();
                    fullyEndFunction?.Invoke();
                });
        }

        public override void SetLastState()
        {
            // Both objects must be assigned, or these lines throw.
            StarGameObject.gameObject.SetActive(true);
            StarGameObject.position = TargetPoint.position;
        }

        #endregion AdditionalHideEffectBase
    }
}
