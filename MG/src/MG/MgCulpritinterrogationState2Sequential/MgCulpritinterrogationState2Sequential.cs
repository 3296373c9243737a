/*
 * Runs an ordered click stage: elements must be clicked one after another in list order, and the
 * stage is won when every entry in State.Clicked is true. Only one element at a time takes input,
 * because SetInput toggles raycasts on its child Images. Init switches input off for all elements,
 * and each click disables the clicked one and enables and marks the next. UpdateState reopens the
 * first unclicked element when a state is restored. A custom hint pointing at the first unclicked
 * element is registered in BeginStage and cleared when the object is disabled.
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

namespace MG.MgCulpritinterrogationState2Sequential
{
	public class MgCulpritinterrogationState2Sequential : AMgStageController<MgCulpritinterrogationState2Sequential.State>
	{
		[SerializeField] private List<ElementControllerState2Sequential> _elemtnts = new List<ElementControllerState2Sequential>();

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
				// Every element starts unclickable; the first one is opened by UpdateState.
				SetInput(_elemtnts[i].gameObject, false);
			}
		}

		public override IMgStageState GetDefaultState()
		{
			var state = new State() { Clicked = new List<bool>(), IsSkipped = false };
			for (int i = 0; i < _elemtnts.Count; i++)
			{
				state.Clicked.Add(false);
			}
			return state;
		}

		public override void BeginStage(Action onComplete)
		{
			if (HintController.Instance != null)
			{
				HintController.Instance.SetCustomHint(this.gameObject.scene.name, CustomHint);
			}
			base.BeginStage(onComplete);
		}

		public override void SetVisibleForReset(bool isVisible, Action onComplete)
		{
			_alpha.DOFade(isVisible ? 1f : 0f, 0.3f).OnComplete(() =>
			{
				// After fading out, every element gets its marker hidden, its input switched off
				// and SetRemoveObjects(true, false), ready for a fresh run.
				if (!isVisible)
				{
					for (int i = 0; i < _state.Clicked.Count; i++)
					{
						_elemtnts[i].ShowAdd(false);
						SetInput(_elemtnts[i].gameObject, false);
						_elemtnts[i].SetRemoveObjects(true, false);
					}
				}
				onComplete?.Invoke();
			});
		}

		public override void EndStage(Action onComplete)
		{
			base.EndStage(onComplete);
		}

		public override bool CheckWin()
		{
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
			for (int i = 0; i < _state.Clicked.Count; i++)
			{
				if (!_state.Clicked[i])
				{
					_state.Clicked[i] = true;
					_elemtnts[i].ShowAdd(false);
					SetInput(_elemtnts[i].gameObject, false);
					// Uses the same SetRemoveObjects arguments as a normal click.
					_elemtnts[i].SetRemoveObjects(false, true);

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
			// Walks elements in order and stops after the first unclicked one; for Clicked [true,
			// true, false, false], elements 0 and 1 lose their markers and input and get
			// SetRemoveObjects(false, false), element 2 is marked and clickable, and element 3 is
			// left untouched.
			for (int i = 0; i < _elemtnts.Count; i++)
			{
				_elemtnts[i].ShowAdd(!_state.Clicked[i]);
				SetInput(_elemtnts[i].gameObject, !_state.Clicked[i]);
				if (_state.Clicked[i])
				{
					_elemtnts[i].SetRemoveObjects(false, false);
				}
				if (!_state.Clicked[i])
				{
					break;
				}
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

		private void OnElementClicked(ElementControllerState2Sequential current)
		{
			int index = _elemtnts.FindIndex(x => x == current);
			// There is no check for an earlier click here; turning off the clicked element's input
			// is what keeps it from being clicked again.
			if (index > -1)
			{
				_state.Clicked[index] = true;
				SetInput(_elemtnts[index].gameObject, false);
				_elemtnts[index].SetRemoveObjects(false, true);

				// The last element has no successor, so nothing further is opened after it.
				if (index + 1 < _elemtnts.Count)
				{
					_elemtnts[index + 1].ShowAdd(true);
					SetInput(_elemtnts[index + 1].gameObject, true);
				}

				OnStateUpdate?.Invoke(this._state);
				if (CheckWin())
				{
					OnStageCompleted?.Invoke();
				}
			}
		}

		private List<GameObject> CustomHint()
		{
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

		private void SetInput(GameObject gameObject, bool state)
		{
			// Only Images on active objects are found, so inactive children keep their current
			// raycast setting.
			Image[] imgs = gameObject.GetComponentsInChildren<Image>();
			foreach (var img in imgs)
			{
				img.raycastTarget = state;
			}
		}

		public class State : IMgStageState
		{
			public List<bool> Clicked;
			public bool IsSkipped;
		}
	}
}
