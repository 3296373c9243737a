/*
 * Runs a find-all stage: each element must be clicked once, in any order, and the stage is won
 * when every entry in State.Clicked is true. A click marks its index, publishes the state and
 * checks for a win; repeat clicks on a marked element change nothing. While shown, the stage
 * registers a custom hint under its scene name that points at the first unclicked element, and it
 * clears that hint when disabled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.EventSystems;
using DG.Tweening;
using MG.Base;
using DG.Tweening;
using UnityEngine.UI;
using HintSystem;

namespace MG.MgCulpritinterrogationState2
{
	public class MgCulpritinterrogationState2 : AMgStageController<MgCulpritinterrogationState2.State>
	{
		[SerializeField] private List<ElementControllerState2> _elemtnts = new List<ElementControllerState2>();

		private CanvasGroup _alpha;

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
				_elemtnts[i].Init();
				_elemtnts[i].OnClick += OnElementClicked;
			}
		}

		public override IMgStageState GetDefaultState()
		{
			var state = new State() { Clicked = new List<bool>(), IsSkipped = false };
			for (int i = 0; i < _elemtnts.Count; i++)
			{
				// One flag per element, in list order; the index links each click to its element.
				state.Clicked.Add(false);
			}
			return state;
		}

		public override void SetVisibleForReset(bool isVisible, Action onComplete)
		{
			if (isVisible && HintController.Instance != null)
			{
				HintController.Instance.SetCustomHint(this.gameObject.scene.name, CustomHint);
			}
			_alpha.DOFade(isVisible ? 1f : 0f, 0.3f).OnComplete(() =>
			{
				onComplete?.Invoke();
			});
		}

		public override bool CheckWin()
		{
			// An empty list counts as won.
			for (int i = 0; i < _state.Clicked.Count; i++)
			{
				if (!_state.Clicked[i])
				{
					return false;
				}
			}

			return true;
		}

		public override IEnumerator Skip(bool isChained)
		{
			_state.IsSkipped = true;
			// Marks every missing element as clicked and hides its marker, then publishes once and
			// completes.
			for (int i = 0; i < _state.Clicked.Count; i++)
			{
				if (!_state.Clicked[i])
				{
					_state.Clicked[i] = true;
					_elemtnts[i].ShowAdd(false);
				}
			}
			this.OnStateUpdate?.Invoke(this._state);
			if (CheckWin())
			{
				OnStageCompleted?.Invoke();
			}
			yield return null;
		}

		public override void UpdateState(State state)
		{
			_state = state;
			for (int i = 0; i < _elemtnts.Count; i++)
			{
				// Markers are shown only for elements not yet clicked.
				_elemtnts[i].ShowAdd(!_state.Clicked[i]);
			}

			if (CheckWin())
			{
				OnStageCompleted?.Invoke();
			}
		}

		private void OnDisable()
		{
			if (HintController.Instance != null)
			{
				HintController.Instance.SetCustomHint("", null);
			}
		}

		private void OnElementClicked(ElementControllerState2 current)
		{
			int index = _elemtnts.FindIndex(x => x == current);
			// Already clicked elements are ignored, so each element is counted once and state is
			// published once for it.
			if (index > -1 && !_state.Clicked[index])
			{
				_state.Clicked[index] = true;
				OnStateUpdate?.Invoke(this._state);
				if (CheckWin())
				{
					OnStageCompleted?.Invoke();
				}
			}
		}

		private List<GameObject> CustomHint()
		{
			// The hint targets the first unclicked element in list order, or returns null when all
			// are clicked.
			for (int i = 0; i < _state.Clicked.Count; i++)
			{
				if (!_state.Clicked[i])
				{
					List<GameObject> objects = new List<GameObject>();
					objects.Add(_elemtnts[i].gameObject);
					return objects;
				}
			}
			return null;
		}

		public class State : IMgStageState
		{
			public List<bool> Clicked;
			public bool IsSkipped;
		}
	}
}
