/*
 * Runs the rotating-maze stage. The player turns the maze in 90-degree steps, after which the ball
 * falls, possibly through paired holes, and reports back through SaveNewState. State holds the
 * maze angle, ball position, one open flag per hole and the win flag. UpdateState applies that
 * state to the scene, while each settle of the ball or a skip rewrites it and raises
 * OnStateUpdate. Init must run before GetDefaultState, because the ball's start position is
 * captured there.
 */
using System;
using System.Collections;
using DG.Tweening;
using MG.Base;
using UnityEngine;

namespace MG.StartingMechanism
{
	public class MmgStartingMechanismStage : AMgStageController<MmgStartingMechanismStage.State>
	{
		#region Editor fields
		[SerializeField] private Transform _maze;
		[SerializeField] private MmgStartingMechanismBall _ball;
		[SerializeField] private MmgStartingMechanismHole[] _holes;
		[SerializeField] private Collider2D _exitCollider;
		[SerializeField] private AudioClip _resetAudio;
		[SerializeField] private AudioClip _ballEndMovementAudio;
		[SerializeField] private AudioClip _ballInHoleAudio;
		#endregion

		#region Constants
		private const float TWEEN_DURATION = 0.5f;
		#endregion

		#region Private fields
		/// <summary>
		/// Captured from the scene in Init; it is the default ball position and the target of the
		/// reset animation.
		/// </summary>
		private Vector3 _ballStartPosition;
		#endregion

		#region Events
		public override event Action<IMgStageState> OnStateUpdate;
		public override event Action OnStageCompleted;
		public override event Action OnStageFailed = delegate {};
		#endregion

		#region Stage controller implementation
		public override void Init()
		{
			_ball.Init(this, _exitCollider, _ballEndMovementAudio);

			_ballStartPosition = _ball.transform.localPosition;

			foreach (var hole in _holes)
			{
				hole.Init(_ball, _ballInHoleAudio);
			}
		}

		/// <summary>
		/// A zero-filled HolesState means every hole starts open.
		/// </summary>
		public override IMgStageState GetDefaultState()
		{
			return new State
			{
				HolesState = new int[_holes.Length],
				MazeAngle = 0,
				BallX = _ballStartPosition.x,
				BallY = _ballStartPosition.y,
			};
		}

		public override void UpdateState(State state)
		{
			_state = state;
			_maze.localEulerAngles = new Vector3(0, 0, _state.MazeAngle);

			for (int i = 0; i < _holes.Length; i++)
			{
				MmgStartingMechanismHole hole = _holes[i];
				// 0 means open and any other value closed, the same encoding that SaveNewState
				// writes.
				hole.IsHoleOpen = _state.HolesState[i] == 0;
			}

			_ball.transform.localPosition = new Vector2(_state.BallX, _state.BallY);
		}

		public override void SetVisibleForReset(bool isVisible, Action onComplete)
		{
			// Animate state
			if (!isVisible)
			{
				// Animates only when something differs from the start; otherwise onComplete fires
				// at once.
				if (_ball.transform.localPosition != _ballStartPosition || _state.MazeAngle != 0)
				{
					StaticInstance<AudioSystem>.Instance.PlayEffectSound(_resetAudio);

					// Animate ball reset
					_ball.transform.DOScale(new Vector3(0, 0, 0), TWEEN_DURATION / 2)
						.OnComplete(() =>
						{
							_ball.transform.localPosition = _ballStartPosition;
							_ball.transform.DOScale(new Vector3(1, 1, 1), TWEEN_DURATION / 2);
						});

					// Animate maze reset
					_maze.transform.DOLocalRotate(new Vector3(0, 0, 0), TWEEN_DURATION)
						.OnComplete(() =>
						{
							// onComplete waits on the maze rotation only, which lasts the full
							// duration, as long as both ball halves together.
							onComplete?.Invoke();
						});

					// The ball scale and position are reset here, but _state is left unchanged.
					return;
				}
				else
				{
					onComplete?.Invoke();
				}
			}
			// Hide without animation
			else
			{
				onComplete?.Invoke();
			}
		}

		public override bool CheckWin()
		{
			return _state.IsWon;
		}

		public override IEnumerator Skip(bool isChained)
		{
			Vector2 winPosition = _exitCollider.transform.localPosition;
			_state.IsWon = true;
			_state.BallX = winPosition.x;
			_state.BallY = winPosition.y;
			// A fresh zero array reopens every hole.
			_state.HolesState = new int[_holes.Length];
			OnStateUpdate?.Invoke(_state);

			_ball.transform.DOScale(new Vector3(0, 0, 0), TWEEN_DURATION / 2)
				.OnComplete(() =>
				{
					_ball.transform.localPosition = winPosition;
					_ball.transform.DOScale(new Vector3(1, 1, 1), TWEEN_DURATION / 2);
				});

			// Waits for both shrink and grow halves to finish; IsWon was set above, so CheckWin
			// then returns true.
			yield return new WaitForSeconds(TWEEN_DURATION);

			if (CheckWin())
			{
				OnStageCompleted?.Invoke();
			}
		}
		#endregion

		public void RotateTheMaze(int direction)
		{
			LockController.Instance.Lock(this);

			// For example, angle 270 with direction 1 gives 360 % 360 = 0, while angle 0 with
			// direction -1 gives -90, because C# % keeps the sign.
			_state.MazeAngle = (_state.MazeAngle + 90f * direction) % 360;

			_maze.DOLocalRotate(new Vector3(0, 0, _state.MazeAngle), TWEEN_DURATION)
				.OnComplete(() => {
					// The ball starts falling only after the maze finishes turning, and the lock
					// is released only once the routine has been started.
					StartCoroutine(_ball.MovingBallRoutine());

					LockController.Instance.UnLock(this);
				});
		}

		public void SaveNewState(bool isWon, Vector2 ballPosition)
		{
			_state.IsWon = isWon;
			_state.BallX = ballPosition.x;
			_state.BallY = ballPosition.y;
			for (int i = 0; i < _state.HolesState.Length; i++)
			{
				// Holes are read from the scene, 0 for open and 1 for closed, so holes reopened by
				// the ball leaving them are persisted.
				_state.HolesState[i] = _holes[i].IsHoleOpen ? 0 : 1;
			}

			OnStateUpdate?.Invoke(_state);

			if (isWon)
			{
				OnStageCompleted?.Invoke();
			}
		}

		#region State
		[Serializable]
		public class State : IMgStageState
		{
			/// <summary>
			/// One entry per hole in _holes order.
			/// </summary>
			public int[] HolesState;
			public float MazeAngle;
			public float BallX;
			public float BallY;
			public bool IsWon;
		}
		#endregion
	}
}
