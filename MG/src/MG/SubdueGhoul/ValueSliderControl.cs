/*
 * Binds a UI Slider to the value-control base. Initialize copies the range and value onto the
 * slider and subscribes to it, and slider moves raise OnValueChanged only while the control is
 * interactable.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace MG.SubdueGhoul
{
	public class ValueSliderControl : AValueControl
	{
		[SerializeField] private Slider _slider;

		public override event Action<AValueControl, float> OnValueChanged;

		public override void Initialize(float min, float max, float value)
		{
			base.Initialize(min, max, value);

			_slider.minValue = min;
			_slider.maxValue = max;
			_slider.value = value;

			_slider.onValueChanged.AddListener(OnSliderChanged);
		}

		public override void SetValue(float value)
		{
			base.SetValue(value);
			// Updating without notification keeps programmatic sets from coming back through
			// OnSliderChanged as user changes.
			_slider.SetValueWithoutNotify(value);
		}

		private void OnSliderChanged(float value)
		{
			// Changes ignored here leave _value and listeners untouched.
			if (!_isInteractable)
			{
				return;
			}

			_value = value;
			OnValueChanged?.Invoke(this, _value);
		}

		public override void SetInteractable(bool isInteractable)
		{
			base.SetInteractable(isInteractable);

			_slider.interactable = isInteractable;
		}
	}
}
