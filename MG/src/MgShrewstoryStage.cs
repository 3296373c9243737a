/*
 * Runs one stage of the circle puzzle. It keeps each circle's local Euler angles in State, indexed
 * in the same order as _setCircles, and restores them when the stage begins. Init must run first,
 * so that circles can call SaveCirclesState after each drag. That call stores the rotations and
 * raises OnStateUpdate. If every circle is within tolerance, it also starts a routine that locks
 * input, tweens all circles exactly onto their targets, waits, raises completion and locks the
 * circles. Skip follows the same path without the global lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Numerics;
using MG.Base;
using UnityEngine;
using Vector3 = UnityEngine.Vector3;
using Quaternion = UnityEngine.Quaternion;

public class MgShrewstoryStage : AMgStageController<MgShrewstoryStage.State>
{
	[SerializeField] private MgShrewstoryCircle[] _setCircles;
	/// <summary>
	/// When set, the stage object stays active after EndStage.
	/// </summary>
	[SerializeField] private bool _isLastStage;

	public class State : IMgStageState
	{
		/// <summary>
		/// Euler angles in degrees, one entry per circle in _setCircles order.
		/// </summary>
		public List<System.Numerics.Vector3> circleRotations;
	}

	public override event Action<IMgStageState> OnStateUpdate;

	public override event Action OnStageCompleted;

	public override event Action OnStageFailed;

	public override void Init()
	{
		foreach (var circle in _setCircles) circle.SetStage = this;
	}

	public override IMgStageState GetDefaultState()
	{
		var defaultState = new State();

		defaultState.circleRotations = new List<System.Numerics.Vector3>();

		foreach (var circle in _setCircles)
		{
			// The default state is the rotation the circles have in the scene when this is called.
			var rotation = circle.transform.localRotation.eulerAngles;

			defaultState.circleRotations.Add(new System.Numerics.Vector3(rotation.x, rotation.y, rotation.z));
		}

		return defaultState;
	}

	public override void BeginStage(Action onComplete)
	{
		gameObject.SetActive(true);

		// The state list needs at least one entry per circle, or indexing throws.
		for (var i = 0; i < _setCircles.Length; i++)
		{
			var rotation = _state.circleRotations[i];

			_setCircles[i].transform.localRotation = Quaternion.Euler(new Vector3(rotation.X, rotation.Y, rotation.Z));
		}

		base.BeginStage(onComplete);
	}

	public override void SetVisibleForReset(bool isVisible, Action onComplete)
	{
		// Tweens are started but not awaited: onComplete runs at once, and isVisible is not read.
		foreach (var circle in _setCircles) circle.ResetToInitial();

		onComplete?.Invoke();
	}

	public override void EndStage(Action onComplete)
	{
		if (!_isLastStage)
			gameObject.SetActive(false);

		base.EndStage(onComplete);
	}

	public override bool CheckWin()
	{
		foreach (var circle in _setCircles)
		{
			if (!circle.IsCorrect())
				return false;
		}

		return true;
	}

	public override IEnumerator Skip(bool isChained)
	{
		foreach (var circle in _setCircles) circle.MoveToCorrect();

		yield return new WaitForSeconds(2.0f);

		// If the tweens have not brought every circle within tolerance after two seconds,
		// completion is not raised.
		if (!CheckWin()) yield break;

		OnStageCompleted?.Invoke();

		LockCircles(true);
	}

	public override void UpdateState(State state) { _state = state; }

	public void SaveCirclesState()
	{
		// A count mismatch only logs; the loop still indexes the state by circle count, so a
		// shorter list throws.
		if (_setCircles.Length != _state.circleRotations.Count)
		{
			Log.Warning(Log.LogType.All,
				$"The count of circles is not equal to the saved count {_setCircles.Length} : {_state.circleRotations.Count}",
				this);
		}

		for (var i = 0; i < _setCircles.Length; i++)
		{
			var rotation = _setCircles[i].transform.localRotation.eulerAngles;

			_state.circleRotations[i] = new System.Numerics.Vector3(rotation.x, rotation.y, rotation.z);
		}

		OnStateUpdate?.Invoke(_state);

		if (CheckWin()) StartCoroutine(WinRoutine());
	}

	private IEnumerator WinRoutine()
	{
		// Blocks input while the circles tween into place; the lock is released before completion
		// is announced.
		LockController.Instance.Lock(this);

		foreach (var circle in _setCircles)
		{
			circle.MoveToCorrect();

			// Starts one circle's tween per frame.
			yield return null;
		}

		yield return new WaitForSeconds(2.0f);

		LockController.Instance.UnLock(this);

		OnStageCompleted?.Invoke();

		LockCircles(true);
	}

	/// <summary>
	/// Locked circles ignore new presses, so the solved layout cannot be changed.
	/// </summary>
	private void LockCircles(bool state) { foreach (var circle in _setCircles) circle.IsLocked = state; }
}
