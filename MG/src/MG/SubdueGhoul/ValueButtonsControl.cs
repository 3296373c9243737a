/*
 * A two-button control that moves its inherited value by a fixed step per click, snaps near-bound
 * results onto the bound, flashes a sprite and raises OnValueChanged with itself and the new
 * value. Initialize subscribes both buttons, so clicks do nothing before it runs, and clicks are
 * dropped while not interactable.
 */
using System;
using DG.Tweening;
using UnityEngine;

namespace MG.SubdueGhoul
{
    public class ValueButtonsControl : AValueControl
    {
        [SerializeField] private PointerEventsHandler _addBtn;
        [SerializeField] private PointerEventsHandler _subBtn;
        [SerializeField] private SpriteRenderer _clickAdd;
        [SerializeField] private float _stepValue;

        private Sequence _clickEffect;

        public override event Action<AValueControl, float> OnValueChanged;

        public override void Initialize(float min, float max, float value)
        {
            base.Initialize(min, max, value);

            _addBtn.OnMouseClick += OnAddClick;
            _subBtn.OnMouseClick += OnSubClick;
        }

        private void OnSubClick(PointerEventsHandler obj)
        {
            ChangeValue(-_stepValue);
        }

        private void OnAddClick(PointerEventsHandler obj)
        {
            ChangeValue(_stepValue);
        }

        private void ChangeValue(float delta)
        {
            if (_isInteractable == false)
            {
                return;
            }

            float result = _value + delta;
            // Snapping absorbs float drift: stepping 0.1 up from 0 can give about 0.9999999, which
            // lies within 0.001 of max 1, becomes exactly 1 and then passes the range check.
            if (Mathf.Abs(result - _maxValue) < Mathf.Abs(delta) * 0.01f) result = _maxValue;
            if (Mathf.Abs(result - _minValue) < Mathf.Abs(delta) * 0.01f) result = _minValue;

            // A step that would leave [min, max] is ignored entirely, not clamped. With step 0.3
            // from 0.9 and max 1, nothing happens.
            if (result < _minValue || result > _maxValue)
            {
                return;
            }

            PlayClickEffect(ref _clickEffect, _clickAdd);

            this._value = result;

            OnValueChanged?.Invoke(this, _value);
        }

        private static void PlayClickEffect(ref Sequence sequence, SpriteRenderer addEffect)
        {
            // Killing a running flash lets it restart rather than overlap.
            if (sequence != null && sequence.IsActive())
            {
                sequence.Kill();
            }

            sequence = DOTween.Sequence();

            sequence.Append(addEffect.DOFade(1, .25f));
            sequence.Append(addEffect.DOFade(0, .25f));
        }
    }
}
