/*
 * A range-bound float value control: subclasses raise OnValueChanged, and callers set min, max and
 * the starting value through Initialize before toggling interactability.
 */
using System;
using UnityEngine;

namespace MG.SubdueGhoul
{
    public abstract class AValueControl : MonoBehaviour
    {
        protected float _minValue;
        protected float _maxValue;
        protected float _value;
        protected bool _isInteractable;

        public float Value => _value;

        public abstract event Action<AValueControl, float> OnValueChanged;

        public virtual void Initialize(float min, float max, float value)
        {
            _minValue = min;
            _maxValue = max;
            // The base SetValue stores the value without clamping it to the range.
            SetValue(value);
        }

        public virtual void SetInteractable(bool isInteractable)
        {
            _isInteractable = isInteractable;
        }

        public virtual void SetValue(float value)
        {
            _value = value;
        }
    }
}
