/*
 * Runs a stage of clickable objects, where each object has a completed flag at its own index in
 * CleansingsnakesandyourselfState. An object is shown only while it is not completed and is not
 * blocked. An object is blocked while any incomplete object lists it in BlockClickObjects.
 * Clicking an object marks it done, hides it, and re-evaluates the objects it was blocking. The
 * stage completes when every flag is true.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MG.Base;
using Newtonsoft.Json.Bson;
using UnityEngine;

namespace MG.Cleansingsnakesandyourself
{
	public class MmgCleansingsnakesandyourselfStage : AMgStageController<MmgCleansingsnakesandyourselfStage.State>
	{
        #region Serialize Fields
		[SerializeField]
		private List<ClickObjectCleansingsnakesandyourself> _clickObjectCleansingsnakesandyourselfs;
		[SerializeField]
		private List<ActionStep> _resetSteps;
        #endregion

        #region Events
		public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed = () => { };
        #endregion

        #region Method
		public override void BeginStage(Action onComplete)
		{
			base.BeginStage(onComplete);
		}

		public override bool CheckWin()
		{
			bool isAllResolved = true;
			// An empty flag array counts as resolved.
			for (int i = 0; i < _state.CleansingsnakesandyourselfState.Length; i++)
			{
				if (_state.CleansingsnakesandyourselfState[i] == false)
				{
					isAllResolved = false;
					break;
				}
			}
			return isAllResolved;
		}

		public override void EndStage(Action onComplete)
		{
			base.EndStage(onComplete);
		}

		public override IMgStageState GetDefaultState()
		{
			State state = new State();
			// There is one flag per object, in list order, and all flags start as false.
			state.CleansingsnakesandyourselfState = new bool[_clickObjectCleansingsnakesandyourselfs.Count];
			for (int i = 0; i < state.CleansingsnakesandyourselfState.Length; i++)
			{
				state.CleansingsnakesandyourselfState[i] = false;
			}
			return state;
		}

		public override void Init()
		{
			for (int i = 0; i < _clickObjectCleansingsnakesandyourselfs.Count; i++)
			{
				_clickObjectCleansingsnakesandyourselfs[i].Init(this);
			}
		}

		public override void SetVisibleForReset(bool isVisible, Action onComplete)
		{
			// When the stage is shown, visibility is recomputed from the state before the reset
			// steps run. Hiding makes no changes and reports completion at once.
			if (isVisible)
			{
				for (int i = 0; i < _clickObjectCleansingsnakesandyourselfs.Count; i++)
				{
					_clickObjectCleansingsnakesandyourselfs[i].gameObject.SetActive(!_state.CleansingsnakesandyourselfState[i] && !IsClickObjectBlocked(_clickObjectCleansingsnakesandyourselfs[i]));
				}
				Executor.Execute(_resetSteps, gameObject, onComplete);
			}
			else
			{
				onComplete?.Invoke();
			}
		}

		public override IEnumerator Skip(bool isChained)
		{
			// Skipping marks everything done and publishes that state first. It then hides every
			// object and applies its completion steps without animation, which ensures CheckWin
			// returns true.
			for (int i = 0; i < _state.CleansingsnakesandyourselfState.Length; i++)
			{
				_state.CleansingsnakesandyourselfState[i] = true;
			}
			OnStateUpdate?.Invoke(_state);
			for (int i = 0; i < _clickObjectCleansingsnakesandyourselfs.Count; i++)
			{
				_clickObjectCleansingsnakesandyourselfs[i].gameObject.SetActive(false);
				_clickObjectCleansingsnakesandyourselfs[i].LoadCompleteSteps();
			}
			if (CheckWin())
			{
				OnStageCompleted?.Invoke();
			}
			yield return null;
		}

		public override void UpdateState(State state)
		{
			_state = state;
			for (int i = 0; i < _clickObjectCleansingsnakesandyourselfs.Count; i++)
			{
				// Visibility follows the same rule that SetClickEventDone applies. Completed
				// objects also load their completion steps, so a restored state looks finished.
				_clickObjectCleansingsnakesandyourselfs[i].gameObject.SetActive(!_state.CleansingsnakesandyourselfState[i] && !IsClickObjectBlocked(_clickObjectCleansingsnakesandyourselfs[i]));
				if (_state.CleansingsnakesandyourselfState[i])
				{
					_clickObjectCleansingsnakesandyourselfs[i].LoadCompleteSteps();
				}
			}
		}

		public void SetClickEventDone(ClickObjectCleansingsnakesandyourself dragObjectCleansingsnakesandyourself)
		{
			_state.CleansingsnakesandyourselfState[_clickObjectCleansingsnakesandyourselfs.IndexOf(dragObjectCleansingsnakesandyourself)] = true;
			OnStateUpdate?.Invoke(_state);
			dragObjectCleansingsnakesandyourself.gameObject.SetActive(false);
			foreach (ClickObjectCleansingsnakesandyourself item in dragObjectCleansingsnakesandyourself.BlockClickObjects)
			{
				// Completing this object can unblock the listed item. The item stays hidden if it
				// is already complete or if another incomplete object still blocks it.
				item.gameObject.SetActive(!IsClickObjectComplete(item) && !IsClickObjectBlocked(item));
			}
			if (CheckWin())
			{
				OnStageCompleted?.Invoke();
			}
		}

		public bool IsClickObjectComplete(ClickObjectCleansingsnakesandyourself dragObjectCleansingsnakesandyourself)
		{
			return _state.CleansingsnakesandyourselfState[_clickObjectCleansingsnakesandyourselfs.IndexOf(dragObjectCleansingsnakesandyourself)];
		}

		/// <summary>
		/// For example, if A lists B, B stays hidden while A is incomplete. Once A is done, B is
		/// shown, unless some other incomplete object also lists B.
		/// </summary>
		public bool IsClickObjectBlocked(ClickObjectCleansingsnakesandyourself dragObjectCleansingsnakesandyourself)
		{
			bool isBlocked = false;
			for (int i = 0; i < _clickObjectCleansingsnakesandyourselfs.Count; i++)
			{
				if (!IsClickObjectComplete(_clickObjectCleansingsnakesandyourselfs[i]))
				{
					for (int j = 0; j < _clickObjectCleansingsnakesandyourselfs[i].BlockClickObjects.Count; j++)
					{
						if (_clickObjectCleansingsnakesandyourselfs[i].BlockClickObjects[j] == dragObjectCleansingsnakesandyourself)
						{
							isBlocked = true;
							break;
						}
					}
				}
			}
			return isBlocked;
		}
        #endregion

        public class State : IMgStageState
        {
            public bool[] CleansingsnakesandyourselfState;
        }
    }
}
