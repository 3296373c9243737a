/*
 * Runs a rotation-swap puzzle: clicking two elements of the same Type swaps their angles, and the
 * stage is won when every element's angle equals its RightAngle. Each finished rotation reports
 * its angle through OnEndOfTurn, which writes it into State.Angles, publishes the state and checks
 * for a win. CheckWin also sets IsWin and publishes the state when it succeeds, and IsWin stops
 * completion from being announced again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.EventSystems;
using DG.Tweening;
using MG.Base;
using DG.Tweening;

namespace MG.MgCulpritinterrogation
{
	public class MgCulpritinterrogation : AMgStageController<MgCulpritinterrogation.State>
	{
		[SerializeField] private List<ElementController> _elemtnts = new List<ElementController>();
		private CanvasGroup _alpha;

		private ElementController _selected;

		public override event Action<IMgStageState> OnStateUpdate;
		public override event Action OnStageCompleted;
		public override event Action OnStageFailed = () =>
		{
		};

		public override void Init()
		{
			_alpha = GetComponent<CanvasGroup>();
			for (int i = 0; i < _elemtnts.Count; i++)
			{
				// Each element's Init reports its angle before this controller subscribes, so
				// OnEndOfTurn does not see that first report.
				_elemtnts[i].Init();
				_elemtnts[i].OnSelect += Select;
				_elemtnts[i].OnChangeAngle += OnEndOfTurn;
			}
		}

		public override IMgStageState GetDefaultState()
		{
			var state = new State() { Angles = new List<int>(), IsSkipped = false, IsWin = false };
			for (int i = 0; i < _elemtnts.Count; i++)
			{
				state.Angles.Add(_elemtnts[i].StartAngle);
			}
			return state;
		}

		public override void SetVisibleForReset(bool isVisible, Action onComplete)
		{
			_alpha.DOFade(isVisible ? 1f : 0f, 0.3f).OnComplete(() =>
			{
				onComplete?.Invoke();
			});
		}

		public override bool CheckWin()
		{
			foreach (var element in _elemtnts)
			{
				// An element counts as solved only when its rounded angle matches its RightAngle.
				bool state = element.State < 0
					? (360 - element.State == element.RightAngle)
					: element.State == element.RightAngle;
				if (!state)
				{
					return false;
				}
			}

			_state.IsWin = true;
			OnStateUpdate?.Invoke(this._state);
			return true;
		}

		public override IEnumerator Skip(bool isChained)
		{
			_state.IsSkipped = true;
			OnStateUpdate?.Invoke(this._state);
			// Rotating to the right angles drives completion through OnEndOfTurn once each tween
			// ends; the coroutine itself ends at once.
			foreach (ElementController element in _elemtnts)
			{
				element.Rotate(element.RightAngle);
			}
			yield break;
		}

		public override void UpdateState(State state)
		{
			_state = state;
			for (int i = 0; i < _elemtnts.Count; i++)
			{
				// Angles are applied directly with no tween and no OnChangeAngle event.
				_elemtnts[i].State = _state.Angles[i];
			}

			// Completes either when the saved state was already won or when the restored angles
			// already match.
			if (_state.IsWin || (!_state.IsWin && CheckWin()))
			{
				OnStageCompleted?.Invoke();
			}
		}

		private void OnEndOfTurn(ElementController current, int angle)
		{
			// Events from elements outside this list are ignored.
			int index = _elemtnts.FindIndex(x => x == current);
			if (index == -1)
			{
				return;
			}
			_state.Angles[index] = angle;

			OnStateUpdate?.Invoke(this._state);
			if (!_state.IsWin && CheckWin())
			{
				OnStageCompleted?.Invoke();
			}
		}

		private void Select(ElementController selected)
		{
			// The first click only remembers the element.
			if (_selected == null)
			{
				_selected = selected;
				return;
			}

			// Clicking the same element again, or one of a different Type, clears the selection
			// without rotating.
			if (_selected == selected ||
				_selected.Type != selected.Type)
			{
				_selected = null;
				return;
			}

			if (_selected.Type == selected.Type)
			{
				LockController.Instance.Lock(this);
				// Both angles are read before either rotation starts, so each element gets the
				// other's original angle.
				var firstAngle = _selected.State;
				var secoundAngle = selected.State;

				_selected.Rotate(secoundAngle);
				// Selection is cleared and the lock released only in the second element's
				// callback, so both rotations may not have ended when the lock is released.
				selected.Rotate(firstAngle, () =>
				{
					_selected = null;
					LockController.Instance.UnLock(this);
				});
			}
		}

		public class State : IMgStageState
		{
			public List<int> Angles;
			public bool IsSkipped;
			public bool IsWin;
		}
	}
}
