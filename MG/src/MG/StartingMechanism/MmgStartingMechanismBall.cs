/*
 * Moves the maze ball. MovingBallRoutine frees the ball to fall along Y while holding the input
 * lock, waits until its vertical velocity settles, and then freezes it. It then reports to the
 * stage whether the ball touches the exit collider, along with its position. The stage calls it
 * after a rotation, and a hole calls it after the ball reappears. Init must run first so the
 * rigidbody, colliders, stage and sound are set.
 */
using System.Collections;
using UnityEngine;

namespace MG.StartingMechanism
{
	public class MmgStartingMechanismBall : MonoBehaviour
	{
		#region Private fields
		private Rigidbody2D _rb;
		private Collider2D _ballCollider;
		private Collider2D _exitCollider;
		private MmgStartingMechanismStage _stageManager;
		private AudioClip _ballEndMovementAudio;

		/// <summary>
		/// Set by a hole when it swallows the ball, and cleared once the ball has grown back at the
		/// end hole.
		/// </summary>
		private bool _isBallInHole;
		#endregion

		#region Properties
		public bool IsBallInHole { get => _isBallInHole; set => _isBallInHole = value; }
		#endregion

		public void Init(MmgStartingMechanismStage stageManager, Collider2D exitCollider, AudioClip ballEndMovementAudio)
		{
			_rb = GetComponent<Rigidbody2D>();
			_ballCollider = GetComponent<Collider2D>();
			_exitCollider = exitCollider;
			_stageManager = stageManager;
			_ballEndMovementAudio = ballEndMovementAudio;
		}

		public IEnumerator MovingBallRoutine()
		{
			LockController.Instance.Lock(this);
			ChangeMovability(true);

			// The olny pupose is to wait for at least one frame to calculate velocity
			yield return new WaitForSeconds(0.1f);

			// Await while velocity > 0 AND audio is played at least once
			bool isMoved = false;
			// Velocity is read only after the short wait. A ball that is already resting ends the
			// loop at once, so isMoved stays false and no stop sound plays.
			while (!Mathf.Approximately(_rb.velocity.y, 0))
			{
				yield return null;
				isMoved = true;
			}

			ChangeMovability(false);

			// No stop sound when a hole took the ball, since the hole plays its own sound.
			if (isMoved && !IsBallInHole)
			{
				StaticInstance<AudioSystem>.Instance.PlayEffectSound(_ballEndMovementAudio);
			}

			LockController.Instance.UnLock(this);

			// Runs after unlocking; the stage writes the new state and may raise completion.
			_stageManager.SaveNewState(CheckWin(), transform.localPosition);
		}

		public void ChangeMovability(bool isDynamic)
		{
			if (!isDynamic)
			{
				// Freezing everything and zeroing velocity stop any remaining drift once the ball
				// has settled or been swallowed.
				_rb.constraints = RigidbodyConstraints2D.FreezeAll;
				_rb.velocity = new Vector2(0, 0);
			}
			else
			{
				// While dynamic, the ball can move only along Y; X position and rotation stay
				// frozen.
				_rb.constraints = RigidbodyConstraints2D.FreezeRotation | RigidbodyConstraints2D.FreezePositionX;
			}
		}

		public bool CheckWin()
		{
			return _ballCollider.IsTouching(_exitCollider);
		}
	}
}
