/*
 * Steps an `HOProgressBarController` up or down by one, passing this effect to the bar, and
 * immediately completes both callbacks. `SetLastState` makes the identical call, so loading saved
 * progress goes through the same increment or decrement as a live show.
 */
using System;
using UnityEngine;

namespace HOSystem
{
    public class AdditionalHideEffectUpdateProgressBar: AdditionalHideEffectBase
    {
        #region Fields

        [SerializeField]
        private HOProgressBarController _hOProgressBarController;
    
        [SerializeField]
        private UpdateType _updateType;
    
        #endregion Fields
    
        #region AdditionalHideEffectBase

        public override void ShowEffect(Action endFunction, Action fullyEndFunction)
        {
            // If `_updateType` matches neither branch, the bar is untouched and the callbacks
            // still run.
            if (_updateType == UpdateType.Increment)
            {
                _hOProgressBarController.IncrementValue(this);
            }
            else if (_updateType == UpdateType.Decrement)
            {
                _hOProgressBarController.DecrementValue(this);
            }
        
            endFunction?.Invoke();
            fullyEndFunction?.Invoke();
        }

        /// <summary>
        /// This is meant for restoring state. Calling it as well as `ShowEffect` for the same
        /// effect would apply the step twice.
        /// </summary>
        public override void SetLastState()
        {
            if (_updateType == UpdateType.Increment)
            {
                _hOProgressBarController.IncrementValue(this);
            }
            else if (_updateType == UpdateType.Decrement)
            {
                _hOProgressBarController.DecrementValue(this);
            }
        }

        #endregion AdditionalHideEffectBase

        /// <summary>
        /// The numbers are stored by Unity serialization, so renumbering would remap values already
        /// set.
        /// </summary>
        private enum UpdateType
        {
            Increment = 0,
            Decrement = 1,
        }
    }
}
