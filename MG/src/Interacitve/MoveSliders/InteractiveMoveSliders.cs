/*
 * Runs a puzzle of 0..1 sliders that each drive the z rotation of linked transforms; it is won
 * when every slider sits exactly on its WinValue. LoadState wires slider events and pushes the
 * saved values into the sliders. Dragging only re-rotates items. Releasing a slider snaps values
 * near their win value, copies the slider values into _state, saves, refreshes the sliders and
 * items, and then checks for a win. _state, SaveState and _winAction come from the base class.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Interacitve.MoveSliders
{
	public class InteractiveMoveSliders : Interactives.InteractiveWithState<InteractiveMoveSliders.State>
	{
		public class State
		{
			public float[] Values;
		}

		[Serializable]
		public class MovableItems
		{
			[SerializeField]
			private InteractiveMoveSlidersSlider _dependsOnSlider = default;
			[SerializeField]
			private Transform _itemTransform = default;
			[SerializeField]
			float _minAngle = -180f, _maxAngle = 180f;

			public void UpdatePosition()
			{
				Vector3 euler = _itemTransform.rotation.eulerAngles;
				// Maps the slider value linearly onto the angle range: with -180, 180 and value
				// 0.25, z becomes -90. The x and y angles are kept from the current world
				// rotation.
				euler.z = _minAngle + (_maxAngle - _minAngle) * _dependsOnSlider.Slider.value;
				_itemTransform.rotation = Quaternion.Euler(euler);
			}
		}


		[SerializeField]
		private InteractiveMoveSlidersSlider[] _sliders = default;
		[SerializeField]
		float _roundToWinValue = 0.05f;
		[SerializeField]
		MovableItems[] _movableItems = default;

        public override List<GameObject> GetHintObject()
        {
            for (int i = 0; i < _sliders.Length; i++)
            {
                // Compares exactly, so a slider counts as solved only after RoundSlideValuesToWin
                // has set it to WinValue itself.
                if (_sliders[i].Slider.value != _sliders[i].WinValue)
                {
                    var hintObjects = new List<GameObject>();
                    hintObjects.Add(_sliders[i].Slider.handleRect.gameObject);
                    return hintObjects;
                }
            }

            return null;
        }


        protected override State GetDefaultState()
        {
            State state = new State();
            state.Values = new float[_sliders.Length];
            for (int i = 0;i < state.Values.Length; ++i)
            {
                state.Values[i] = _sliders[i].DefaultValue;
            }
            return state;
        }

        protected override void LoadState()
        {
            for (int i = 0; i < _sliders.Length; ++i)
            {
                // Copies i so each lambda captures its own slider index rather than the shared
                // loop variable.
                int j = i;
                _sliders[j].Slider.minValue = 0f;
                _sliders[j].Slider.maxValue = 1f;
                _sliders[j].Slider.onValueChanged.AddListener((f) => { OnSliderValueChanged(j, f); });
                _sliders[j].OnPointerDownAction += () => OnSliderStartMove(j);
                _sliders[j].OnPointerUpAction += () => OnSliderFinishMove(j);
            }

            UpdateSliders();
            UpdateMovableItems();
        }

		protected override bool CheckWin()
		{
			bool equals = true;
			for (int i = 0; i < _state.Values.Length; ++i)
			{
				if (_state.Values[i] != _sliders[i].WinValue)
				{
					equals = false;
					break;
				}
			}
			return equals;
		}

		protected override void Win()
		{
			for (int i = 0; i < _sliders.Length; ++i)
			{
				_sliders[i].Slider.interactable = false;
			}
			_winAction.SetActive(true);
		}

		void OnSliderValueChanged(int n, float value)
		{
			UpdateMovableItems();
		}

		void OnSliderStartMove(int n)
		{
		}

		void OnSliderFinishMove(int n)
		{
			// Snapping must come before UpdateStateValues so the snapped value is what gets saved
			// and checked.
			RoundSlideValuesToWin();
			UpdateStateValues();
			UpdateSliders();
			UpdateMovableItems();
			if (CheckWin())
			{
				Win();
			}
		}

		void UpdateSliders()
		{
			for (int i = 0; i < _sliders.Length; ++i)
			{
				_sliders[i].Slider.SetValueWithoutNotify(_state.Values[i]);
				// A slider resting on its win value stops receiving raycasts, which locks it in
				// place.
				_sliders[i].SliderCanvasGroup.blocksRaycasts = _sliders[i].Slider.value == _sliders[i].WinValue ? false : true;
			}
		}

		void UpdateMovableItems()
		{
			for (int i = 0; i < _movableItems.Length; ++i)
			{
				_movableItems[i].UpdatePosition();
			}
		}

		void RoundSlideValuesToWin()
		{
			for (int i = 0; i < _sliders.Length; ++i)
			{
				// Uses a strict open band: with WinValue 1 and _roundToWinValue 0.05, values above
				// 0.95 and below 1.05 snap, and 0.95 itself does not. SetValueWithoutNotify fires
				// no onValueChanged, so items are re-rotated by the caller afterwards.
				if (_sliders[i].Slider.value > _sliders[i].WinValue - _roundToWinValue && _sliders[i].Slider.value < _sliders[i].WinValue + _roundToWinValue)
				{
					_sliders[i].Slider.SetValueWithoutNotify(_sliders[i].WinValue);
				}
			}
		}

		void UpdateStateValues()
		{
			for (int i = 0;i < _sliders.Length;++i)
			{
				_state.Values[i] = _sliders[i].Slider.value;
			}
			SaveState();
		}
	}
}
