/*
 * Runs a finger-rotation stage. Each click turns a Finger's RotatableTransform to its next
 * StateAngles entry, State.Fingerposition2State holds the chosen angle index for each finger, and
 * the stage is won when every index equals winState. UpdateFinger sets only the z angle, either
 * instantly or with a DOTween rotation over _changeTime. A finger's correct-state indicators show
 * only when its index matches winState. Clicks and Skip lock input through LockController, and the
 * win is checked once the _changeTime timer ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MG.Base;
using UnityEngine;
using UnityEngine.UI;

namespace MG.Fingerposition2
{
	public class MmgFingerposition2Stage : AMgStageController<MmgFingerposition2Stage.State>
	{
		public class State : IMgStageState
		{
			public int[] Fingerposition2State;
		}

		[SerializeField] List<Finger> Fingers;

		/// <summary>
		/// Starting angle index for each finger. GetDefaultState copies it, so play never writes
		/// into this array.
		/// </summary>
		[SerializeField] int[] startState = new int[5];
		/// <summary>
		/// Target angle index for each finger. CheckWin reads one entry for each state entry, so
		/// this array must be at least as long as the state.
		/// </summary>
		[SerializeField] int[] winState   = new[] { 2, 2, 2, 2, 2 };

		public AudioClip[] ClickSounds;

		float _changeTime = 0.3f;

		public override event Action<IMgStageState> OnStateUpdate;
		public override event Action OnStageCompleted;
		public override event Action OnStageFailed = () => { };

		public override void BeginStage(Action onComplete) => base.BeginStage(onComplete);

		public override bool CheckWin()
		{
			var result = true;

			for (int i = 0; i < _state.Fingerposition2State.Length; i++)
			{
				if (_state.Fingerposition2State[i] != winState[i])
				{
					result = false;
					break;
				}
			}
			
			return result;
		}

		public override IMgStageState GetDefaultState()
		{
			State defaultState = new State();

			defaultState.Fingerposition2State = new int[startState.Length];
			
			for (int i = 0; i < defaultState.Fingerposition2State.Length; i++)
			{
				defaultState.Fingerposition2State[i] = startState[i];
			}
			
			return defaultState;
		}

		public override void Init()
		{
			for (int i = 0; i < Fingers.Count; i++)
			{
				// The loop variable is copied so each listener captures its own finger index.
				// RemoveAllListeners keeps a repeated Init from stacking listeners.
				var index = i;
				Fingers[i].ClickButton.onClick.RemoveAllListeners();
				Fingers[i].ClickButton.onClick.AddListener(()=>ClickFinger(index));
			}
		}

		public override void SetVisibleForReset(bool isVisible, Action onComplete)
		{
			if (isVisible)
			{
				onComplete?.Invoke();
			}
			else
			{
				// Hiding replaces the state with a fresh default without raising OnStateUpdate,
				// rotates every finger back, and calls onComplete after _changeTime.
				_state = (State)GetDefaultState();

				for (int i = 0; i < Fingers.Count; i++)
				{
					UpdateFinger(i, true);
				}

				ProgramAnimationsManager.StartTimer(_changeTime, onComplete);
			}
		}

		public override IEnumerator Skip(bool isChained)
		{
			// it is more simpler to skip game if player'll click all the buttons
			// so we force this:
			for (int i = 0; i < _state.Fingerposition2State.Length; i++)
			{
				_state.Fingerposition2State[i] = winState[i];
			}
			// The winning state is reported before the rotations run. The coroutine ends after one
			// frame, and completion comes from the timer.
			OnStateUpdate?.Invoke(_state);
			
			LockController.Instance.Lock(this);
			
			for (int i = 0; i < _state.Fingerposition2State.Length; i++)
			{
				UpdateFinger(i, true);
			}
			
			ProgramAnimationsManager.StartTimer(_changeTime, (() =>
			                                                  {
				                                                  LockController.Instance.UnLock(this);
				                                                  
				                                                  if (CheckWin())
				                                                  {
					                                                  OnStageCompleted?.Invoke();
				                                                  }
			                                                  }));
			
			yield return null;
		}

		public override void UpdateState(State state)
		{
			_state = state;

			for (int i = 0; i < Fingers.Count; i++)
			{
				UpdateFinger(i);
			}
		}
		
		public void ClickFinger(int n)
		{
			_state.Fingerposition2State[n]++;

			// Wraps the index at the number of angles. Example: with three angles, index 2 becomes
			// 3 and wraps to 0.
			if (_state.Fingerposition2State[n] >= Fingers[n].StateAngles.Count)
			{
				_state.Fingerposition2State[n] = 0;
			}
			
			LockController.Instance.Lock(this);
			
			UpdateFinger(n, true);
			
			// The state is reported and the win checked only after the rotation time, and input
			// stays locked until then.
			ProgramAnimationsManager.StartTimer(_changeTime, (() =>
			                                                {
				                                                LockController.Instance.UnLock(this);
				                                                OnStateUpdate?.Invoke(_state);
				                                                
				                                                if (CheckWin())
				                                                {
					                                                OnStageCompleted?.Invoke();
				                                                }
			                                                }));
			
			if(ClickSounds.Length > 0) StaticInstance<AudioSystem>.Instance.PlayEffectSound(ClickSounds[UnityEngine.Random.Range(0,ClickSounds.Length)]);
		}

		public void UpdateFinger(int n, bool isWithAnim = false)
		{
			// rotate
			
			var newRotation = Fingers[n].RotatableTransform.localRotation.eulerAngles;
			
			// Keeps the current x and y angles and replaces only z with the angle for the finger's
			// index. Example: StateAngles [0, 45, 90] with index 2 turns the finger to 90 degrees
			// about z.
			newRotation.z = Fingers[n].StateAngles[_state.Fingerposition2State[n]];
			
			if (isWithAnim)
			{
				Fingers[n].RotatableTransform.DOLocalRotate(newRotation, _changeTime);
			}
			else
			{
				Fingers[n].RotatableTransform.localRotation = Quaternion.Euler(newRotation);
			}
			
			if (isWithAnim)
			{
				// Indicators are hidden while the finger turns and set from the index that _state
				// holds when the timer ends.
				Fingers[n].SetActiveCorrectStateIndicatorObjects(false);

				ProgramAnimationsManager.StartTimer(_changeTime, (() =>
				                                                  {
					                                                  Fingers[n].SetActiveCorrectStateIndicatorObjects(_state.Fingerposition2State[n] == winState[n]);
				                                                  }));
			}
			else
			{
				Fingers[n].SetActiveCorrectStateIndicatorObjects(_state.Fingerposition2State[n] == winState[n]);
			}
		}
		
		[Serializable]
		public class Finger
		{
			public Button                ClickButton;
			public Transform             RotatableTransform;
			/// <summary>
			/// One z angle in degrees per state. The count sets where ClickFinger wraps the index
			/// to 0.
			/// </summary>
			public List<float>           StateAngles;
			public List<GameObject>      CorrectStateIndicatorObjects = new List<GameObject>();
			
			public void SetActiveCorrectStateIndicatorObjects(bool state)
			{
				foreach (GameObject correctStateIndicatorObject in CorrectStateIndicatorObjects)
				{
					correctStateIndicatorObject.SetActive(state);
				}
			}
		}
	}
}
