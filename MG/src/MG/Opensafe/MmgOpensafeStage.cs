/*
 * Safe-dial puzzle built from linked sliders: dragging one slider also shifts the sliders it
 * depends on, scaled per link, and the lights show which sliders sit near their win value. The
 * drag-start handler records which slider is held and its value, each change pushes the delta to
 * dependents, and the drag-end handler copies every slider into the state (rounded if set),
 * reports it and checks for a win. State arrays, _startState, _winState and _sliders share one
 * index and must be at least as long as the state.
 */
using System;
using UnityEngine;
using System.Collections;
using MG.Base;

namespace MG.Opensafe
{
	public class MmgOpensafeStage : AMgStageController<MmgOpensafeStage.State>
	{
		public class State : IMgStageState
		{
			public float[] OpensafeState;
		}

		public override event Action<IMgStageState> OnStateUpdate;
		public override event Action OnStageCompleted;
		public override event Action OnStageFailed = () => { };

		/// <summary>
		/// -1 means no slider is held; only the held slider passes its changes on to dependents.
		/// </summary>
		private int _currentSliderNumber = -1;

		[SerializeField] private MmgOpensafeSlider[] _sliders;

		/// <summary>
		/// Sliders run from 0 to this minus one, so 5 gives 0 to 4.
		/// </summary>
		[SerializeField] private int _countOfSliderValues = 5;

		[SerializeField] private bool _isRoundAfterDrop = true;

		/// <summary>
		/// Open interval: with win 2 and delta 0.5, values strictly between 1.5 and 2.5 count, so
		/// 2.5 itself fails.
		/// </summary>
		[SerializeField] private float _valueDeltaForWin = 0.5f;
		[SerializeField] private float _moveAnimationTime = 0.2f;

		[SerializeField] private float[] _startState = new float[4];
		[SerializeField] private float[] _winState = {2, 2, 2, 2};

		private float _currentSliderStartValue;

		/// <summary>
		/// Sliders are set from the state before the base stage begins.
		/// </summary>
		public override void BeginStage(Action onComplete)
		{
			UpdateSlidersValues();
			base.BeginStage(onComplete);
		}

		public override bool CheckWin()
		{
			var isCorrectState = true;
			for (var i = 0; i < _state.OpensafeState.Length; i++)
				if ((_state.OpensafeState[i] > (_winState[i] - _valueDeltaForWin)) && (_state.OpensafeState[i] < (_winState[i] + _valueDeltaForWin)))
				{
				}
				else
				{
					isCorrectState = false;
					break;
				}

			return isCorrectState;
		}

		public override IMgStageState GetDefaultState()
		{
			var state = new State
			{
				OpensafeState = new float[_startState.Length]
			};
			for (var i = 0; i < state.OpensafeState.Length; i++)
			{
				state.OpensafeState[i] = _startState[i];
			}

			return state;
		}

		public override void Init()
		{
			for (var i = 0; i < _sliders.Length; i++)
			{
				// Each listener captures its own copy of the index, not the shared loop variable.
				var n = i;
				_sliders[n].Init();
				_sliders[n].Slider.minValue = 0;
				_sliders[n].Slider.maxValue = _countOfSliderValues - 1;
				
				_sliders[n].Slider.onValueChanged.AddListener(f => OnSliderValueChanged(n, f));
				_sliders[n].OnPointerDownAction += () => OnSliderStartMove(n);
				_sliders[n].OnPointerUpAction += () => OnSliderFinishMove(n);
			}
		}

		public override void SetVisibleForReset(bool isVisible, Action onComplete)
		{
			if (!isVisible) {
				onComplete?.Invoke();
			} else {
				UpdateSlidersValues();
				onComplete?.Invoke();
			}
		}

		public override IEnumerator Skip(bool isChained)
		{
			for (int i = 0; i < _state.OpensafeState.Length; i++) {
				_state.OpensafeState[i] = _winState[i];
			}
			
			OnStateUpdate?.Invoke(_state);
			LockController.Instance.Lock(this);
			UpdateSlidersValues();
			// Input stays locked for the move time before the win check runs.
			ProgramAnimationsManager.StartTimer(_moveAnimationTime, () =>
			{
				LockController.Instance.UnLock(this);
				
				if (CheckWin()) {
					OnStageCompleted?.Invoke();
				}
			});
			yield return null; 
		}

		public override void UpdateState(State state)
		{
			// Only stores and reports the state; sliders are moved to it in BeginStage or when
			// shown again in SetVisibleForReset.
			_state = state;
			OnStateUpdate?.Invoke(_state);
		}

		private void OnSliderValueChanged(int n, float value)
		{
			if (n == _currentSliderNumber) {
				// The delta since the last change: start 1, now 3 gives 2, and a multiplier of
				// -0.5 moves a dependent by -1. SetValueWithoutNotify keeps dependents from firing
				// their own handlers.
				var f = _sliders[n].Slider.value - _currentSliderStartValue;
				_currentSliderStartValue = _sliders[n].Slider.value;
				for (var i = 0; i < _sliders[n].Dependencies.Length; i++)
				{
					var depv = _sliders[n].Dependencies[i].Slider.Slider.value + (f * _sliders[n].Dependencies[i].Multiplier);
					_sliders[n].Dependencies[i].Slider.Slider.SetValueWithoutNotify(depv);
				}
			}

			// Runs for every change, so lights stay current while dragging.
			UpdateSlidersLights();
		}

		private void OnSliderStartMove(int n)
		{
			_currentSliderNumber = n;
			_currentSliderStartValue = _sliders[n].Slider.value;
		}

		private void OnSliderFinishMove(int n)
		{
			_currentSliderNumber = -1;
			UpdateStateValues();

			if (CheckWin())
			{
				OnStageCompleted?.Invoke();
			}
		}

		private int GetSliderId(MmgOpensafeSlider slider)
		{
			for (var i = 0; i < _sliders.Length; i++)
			{
				if (_sliders[i] == slider)
				{
					return i;
				}
			}

			return -1;
		}

		private void UpdateSlidersValues()
		{
			for (var i = 0; i < _sliders.Length; i++)
			{
				_sliders[i].Slider.SetValueWithoutNotify(_state.OpensafeState[i]);
			}

			UpdateSlidersLights();
		}

		private void UpdateSlidersLights()
		{
			for (var i = 0; i < _sliders.Length; i++)
			{
				var curValue = _sliders[i].Slider.value;
				var isActive = (curValue > (_winState[i] - _valueDeltaForWin)) &&
				               (curValue < (_winState[i] + _valueDeltaForWin));
				_sliders[i].SetActiveLightObjects(isActive);
			}
		}

		private void UpdateStateValues()
		{
			for (var i = 0; i < _state.OpensafeState.Length; i++)
			{
				if (_isRoundAfterDrop)
				{
					// Math.Round rounds halves to even by default: 2.5 gives 2, 3.5 gives 4.
					_state.OpensafeState[i] = (float) Math.Round(_sliders[i].Slider.value);
				}
				else
				{
					_state.OpensafeState[i] = _sliders[i].Slider.value;
				}

				// Snaps the slider to the stored value without raising its change handler.
				_sliders[i].Slider.SetValueWithoutNotify(_state.OpensafeState[i]);
			}

			OnStateUpdate?.Invoke(_state);
		}
	}
}
