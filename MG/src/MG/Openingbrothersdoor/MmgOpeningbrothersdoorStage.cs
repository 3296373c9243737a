/*
 * Rotating-dial puzzle: each clicked dial, along with its configured connected dials, turns by a
 * fixed step, and the stage is won when every dial's angle equals its win angle. The integer
 * angles in State are the truth, and the transforms are tweened to match. A click locks input
 * until the clicked dial's tween ends, then reports the state, unlocks and checks for a win. Once
 * won, raycasts are switched off so no dial takes further clicks.
 */
using System;
using System.Collections;
using UnityEngine;
using DG.Tweening;
using MG.Base;

namespace MG.Openingbrothersdoor
{
	public class MmgOpeningbrothersdoorStage : AMgStageController<MmgOpeningbrothersdoorStage.State>
	{
		public class State : IMgStageState
		{
			public int[] Angles;
		}

		[Serializable]
		public class RotatingObjectInfo
		{
			public MmgOpeningbrothersdoorObject RotatingObject;
			public int StartAngle;
			public int WinAngle;
			[Tooltip("Objects that will rotate together with this one.")]
			public MmgOpeningbrothersdoorObject[] ConnectedObjects;
		}

		public override event Action<IMgStageState> OnStateUpdate;
		public override event Action OnStageCompleted;
		public override event Action OnStageFailed = () => { };

		/// <summary>
		/// Added on each click, wrapped with % 360.
		/// </summary>
		[SerializeField] private int _angleStep = 90;
		[SerializeField] private RotatingObjectInfo[] _objectsInfo;

		[SerializeField] private AudioClip _rotationSound;

		private const float TWEEN_TIME = 0.5f;
		
		public override void Init()
		{
			for (int i = 0; i < _objectsInfo.Length; i++)
				_objectsInfo[i].RotatingObject.Init(i, this);
		}

		public override IMgStageState GetDefaultState()
		{
			// The index in Angles matches the index in _objectsInfo and the id each object got in
			// Init.
			var state = new State {Angles = new int[_objectsInfo.Length]};
			for (int i = 0; i < state.Angles.Length; i++)
				state.Angles[i] = _objectsInfo[i].StartAngle;
			return state;
		}

		public override void UpdateState(State state)
		{
			_state = state;
			for (int i = 0; i < _state.Angles.Length; i++)
				_objectsInfo[i].RotatingObject.transform.localEulerAngles = new Vector3(0f, 0f, _state.Angles[i]);
			
			// A restored state that is already solved leaves every dial unclickable.
			SetRaycast(!CheckWin());
		}

		private void SetRaycast(bool newValue)
		{
			foreach (var obj in _objectsInfo)
				obj.RotatingObject.SetRaycast(newValue);
		}

		public override void SetVisibleForReset(bool isVisible, Action onComplete = null)
		{
			if (!isVisible)
			{
				// True when any dial has moved off its start angle.
				var isStarted = false;
				for (int i = 0; i < _state.Angles.Length; i++)
				{
					if (_state.Angles[i] != _objectsInfo[i].StartAngle)
					{
						isStarted = true;
						break;
					}
				}

				if (isStarted)
				{
					AudioSystem.Instance.PlayEffectSound(_rotationSound);
					// Index 0 is tweened on its own below so that only one tween carries
					// onComplete; every tween has the same length, so it fires when all dials are
					// back.
					for (int i = 1; i < _objectsInfo.Length; i++)
						_objectsInfo[i].RotatingObject.transform.DOLocalRotate(new Vector3(0f, 0f, _objectsInfo[i].StartAngle), TWEEN_TIME);

					_objectsInfo[0].RotatingObject.transform.DOLocalRotate(new Vector3(0f, 0f, _objectsInfo[0].StartAngle), TWEEN_TIME).OnComplete(() =>
					{
						onComplete?.Invoke();
					});
				}
				else
				{
					onComplete?.Invoke();
				}
			}
			else
			{
				onComplete?.Invoke();
			}
		}

		/// <summary>
		/// Exact equality, so win angles must be written in the 0–359 form the click wrap produces:
		/// 270 + 90 gives 360 % 360 = 0, never 360.
		/// </summary>
		public override bool CheckWin()
		{
			for (int i = 0; i < _state.Angles.Length; i++)
			{
				if (_state.Angles[i] != _objectsInfo[i].WinAngle)
					return false;
			}

			return true;
		}

		/// <summary>
		/// Sets and reports the win state first, then waits for the shared tween length before
		/// finishing the stage.
		/// </summary>
		public override IEnumerator Skip(bool isChained)
		{
			for (int i = 0; i < _state.Angles.Length; i++)
			{
				_state.Angles[i] = _objectsInfo[i].WinAngle;
			}

			OnStateUpdate?.Invoke(_state);

			AudioSystem.Instance.PlayEffectSound(_rotationSound);
			for (var i = 0; i < _objectsInfo.Length; i++)
			{
				_objectsInfo[i].RotatingObject.transform.DOLocalRotate(new Vector3(0f, 0f, _objectsInfo[i].WinAngle), TWEEN_TIME);
			}

			yield return new WaitForSeconds(TWEEN_TIME);

			if (CheckWin())
			{
				SetRaycast(false);
				OnStageCompleted?.Invoke();
			}
		}

		public void OnObjectClick(MmgOpeningbrothersdoorObject clickedObject)
		{
			// Released in AfterRotation once the clicked dial's tween completes.
			LockController.Instance.Lock(this);
			
			AudioSystem.Instance.PlayEffectSound(_rotationSound);
			
			for (int i = 0; i < _objectsInfo[clickedObject.Id].ConnectedObjects.Length; i++)
			{
				var connectedObject = _objectsInfo[clickedObject.Id].ConnectedObjects[i];
				var id = connectedObject.Id;

				// With a 90 step, a dial at 270 becomes (270 + 90) % 360 = 0.
				_state.Angles[id] = (_state.Angles[id] + _angleStep) % 360;

				_objectsInfo[id].RotatingObject.transform
					.DOLocalRotate(new Vector3(0f, 0f, _state.Angles[id]), TWEEN_TIME);
			}

			_state.Angles[clickedObject.Id] = (_state.Angles[clickedObject.Id] + _angleStep) % 360;
			
			// Only this tween's completion continues the flow; connected dials use the same
			// duration.
			clickedObject.transform.DOLocalRotate(new Vector3(0f, 0f, _state.Angles[clickedObject.Id]), TWEEN_TIME).OnComplete(() =>
			{
				AfterRotation();
			});
		}

		private void AfterRotation()
		{
			OnStateUpdate?.Invoke(_state);
			LockController.Instance.UnLock(this);
			if (CheckWin())
			{
				SetRaycast(false);
				OnStageCompleted?.Invoke();
			}
		}
	}
}
