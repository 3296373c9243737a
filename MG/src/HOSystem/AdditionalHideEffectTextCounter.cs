/*
 * Adds one to, or subtracts one from, an `HOTextCounter`, then completes both callbacks at once.
 * The effect passes itself to the counter. `SetLastState` makes the same call as `ShowEffect`, so
 * a restored effect applies its change once through that path instead of replaying the show.
 */
using System;
using UnityEngine;

namespace HOSystem
{
    public class AdditionalHideEffectTextCounter: AdditionalHideEffectBase
    {
        #region Fields

        [SerializeField]
        private HOTextCounter _hoTextCounter;
    
        [SerializeField]
        private UpdateType _updateType;
    
        #endregion Fields
    
        #region AdditionalHideEffectBase

        public override void ShowEffect(Action endFunction, Action fullyEndFunction)
        {
            // An `_updateType` matching neither value changes nothing, but both callbacks still
            // fire.
            if (_updateType == UpdateType.Increment)
            {
                _hoTextCounter.IncrementValue(this);
            }
            else if (_updateType == UpdateType.Decrement)
            {
                _hoTextCounter.DecrementValue(this);
            }
        
            endFunction?.Invoke();
            fullyEndFunction?.Invoke();
        }

        public override void SetLastState()
        {
            if (_updateType == UpdateType.Increment)
            {
                _hoTextCounter.IncrementValue(this);
            }
            else if (_updateType == UpdateType.Decrement)
            {
                _hoTextCounter.DecrementValue(this);
            }
        }

        #endregion AdditionalHideEffectBase

        /// <summary>
        /// Unity serializes enum fields by their number, so changing these values would reinterpret
        /// existing assignments.
        /// </summary>
        private enum UpdateType
        {
            Increment = 0,
            Decrement = 1,
        }
    }
}
