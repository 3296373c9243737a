/*
 * Runs a finger-pose stage. Each Finger cycles through its state objects on click,
 * State.FingerpositionState holds the shown index for each finger, and the stage is won when every
 * index equals winState. UpdateFinger makes the chosen object's images opaque and the rest
 * transparent, either instantly or over _changeTime. A finger's correct-state indicators show only
 * when its index matches winState. Clicks and Skip lock input through LockController, and the win
 * is checked only once the _changeTime timer ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MG.Base;
using UnityEngine;
using UnityEngine.UI;

namespace MG.Fingerposition
{
	public class MmgFingerpositionStage : AMgStageController<MmgFingerpositionStage.State>
	{
		public class State : IMgStageState
		{
			public int[] FingerpositionState;
		}

		[SerializeField] List<Finger> Fingers;

		/// <summary>
		/// Starting index for each finger. GetDefaultState copies it, so play never writes into
		/// this array.
		/// </summary>
		[SerializeField] int[] startState = new int[5];
		/// <summary>
		/// Target index for each finger. CheckWin reads one entry for each state entry, so this
		/// array must be at least as long as the state.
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

			for (int i = 0; i < _state.FingerpositionState.Length; i++)
			{
				if (_state.FingerpositionState[i] != winState[i])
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

			defaultState.FingerpositionState = new int[startState.Length];
			
			for (int i = 0; i < defaultState.FingerpositionState.Length; i++)
			{
				defaultState.FingerpositionState[i] = startState[i];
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
				// animates every finger to it, and calls onComplete after _changeTime.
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
			for (int i = 0; i < _state.FingerpositionState.Length; i++)
			{
				_state.FingerpositionState[i] = winState[i];
			}
			// The winning state is reported before the animation. The coroutine ends after one
			// frame, and completion is raised later from the timer.
			OnStateUpdate?.Invoke(_state);
			
			LockController.Instance.Lock(this);
			
			for (int i = 0; i < _state.FingerpositionState.Length; i++)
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
			_state.FingerpositionState[n]++;

			// Steps the finger to its next state object and wraps at the count. Example: with
			// three state objects, index 2 becomes 3 and wraps to 0.
			if (_state.FingerpositionState[n] >= Fingers[n].StateObjects.Count)
			{
				_state.FingerpositionState[n] = 0;
			}
			
			LockController.Instance.Lock(this);
			
			UpdateFinger(n, true);
			
			// The state is reported and the win checked only after the animation, and input stays
			// locked until then.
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
			// Only the state object at the finger's index keeps visible images. The alpha change
			// covers every Image under each object, and an animated change starts from the image's
			// current alpha.
			for (int i = 0; i < Fingers[n].StateObjects.Count; i++)
			{
				if (i == _state.FingerpositionState[n])
				{
					foreach (var image in Fingers[n].StateObjects[i].GetComponentsInChildren<Image>())
					{
						if (isWithAnim)
						{
							ProgramAnimationsManager.AnimateImageAlpha(image, image.color.a, 1f, _changeTime);
						}
						else
						{
							var imageColor = image.color;
							
							imageColor.a = 1f;

							image.color = imageColor;
						}
					}
				}
				else
				{
					foreach (var image in Fingers[n].StateObjects[i].GetComponentsInChildren<Image>())
					{
						if (isWithAnim)
						{
							ProgramAnimationsManager.AnimateImageAlpha(image, image.color.a, 0f, _changeTime);
						}
						else
						{
							var imageColor = image.color;
							
							imageColor.a = 0f;

							image.color = imageColor;
						}
					}
				}
			}
			
			if (isWithAnim)
			{
				// Indicators are hidden during an animated change and set from the index that
				// _state holds when the timer ends.
				Fingers[n].SetActiveCorrectStateIndicatorObjects(false);

				ProgramAnimationsManager.StartTimer(_changeTime, (() =>
				                                                  {
					                                                  Fingers[n].SetActiveCorrectStateIndicatorObjects(_state.FingerpositionState[n] == winState[n]);
				                                                  }));
			}
			else
			{
				Fingers[n].SetActiveCorrectStateIndicatorObjects(_state.FingerpositionState[n] == winState[n]);
			}
		}

		[Serializable]
		public class Finger
		{
			public Button                ClickButton;
			public List<GameObject>      StateObjects;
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
