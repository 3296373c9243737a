/*
 * Teleports the ball between paired holes. When the ball enters an open hole's trigger, the hole
 * freezes the ball and shrinks it into its centre. Its _endHole then grows the ball back at its
 * own position and restarts the ball's falling routine. A hole closes when it delivers the ball
 * and reopens only when the ball leaves its trigger, so the arriving ball does not fall straight
 * back in. The input lock is held for each animation.
 */
using DG.Tweening;
using UnityEngine;

namespace MG.StartingMechanism
{
	public class MmgStartingMechanismHole : MonoBehaviour
	{
		#region Editor fields
		[SerializeField] private MmgStartingMechanismHole _endHole;
		#endregion

		#region Constants
		private const float TWEEN_DURATION = 0.3f;
		#endregion

		#region Private fields
		/// <summary>
		/// Open means the hole swallows the ball; the stage saves it as 0 for open and 1 for
		/// closed.
		/// </summary>
		private bool _isHoleOpen;
		private MmgStartingMechanismBall _ballController;
		private Collider2D _ballCollider;
		private AudioClip _ballInHoleAudio;
		#endregion

		#region Properties
		public bool IsHoleOpen { get => _isHoleOpen; set => _isHoleOpen = value; }
		#endregion

		public void Init(MmgStartingMechanismBall ballController, AudioClip ballInHoleAudio)
		{
			_ballController = ballController;
			_ballCollider = _ballController.GetComponent<Collider2D>();
			_ballInHoleAudio = ballInHoleAudio;
		}

		private void OnTriggerEnter2D(Collider2D other)
		{
			// Closed holes and any collider other than the ball are ignored.
			if (!_isHoleOpen || other != _ballCollider)
			{
				return;
			}

			LockController.Instance.Lock(this);

			_ballController.IsBallInHole = true;
			_ballController.ChangeMovability(false);

			StaticInstance<AudioSystem>.Instance.PlayEffectSound(_ballInHoleAudio);

			_ballCollider.transform.DOLocalMove(transform.localPosition, TWEEN_DURATION);

			// Shrinking and moving to the hole centre run in parallel; only when the shrink
			// completes is the ball handed to the paired hole and the lock released.
			_ballCollider.transform.DOScale(new Vector3(0, 0, 0), TWEEN_DURATION).OnComplete(() => {
				_endHole.MoveBallUp();

				LockController.Instance.UnLock(this);
			});
		}

		private void OnTriggerExit2D(Collider2D other)
		{
			// Reopens a closed hole once the ball leaves it, for example after the ball arrived
			// here through MoveBallUp.
			if (!_isHoleOpen && other == _ballCollider)
			{
				_isHoleOpen = true;
			}
		}

		public void MoveBallUp()
		{
			LockController.Instance.Lock(this);

			// Closed before the ball appears inside this hole's trigger, so the arrival does not
			// trigger another teleport.
			_isHoleOpen = false;
			_ballCollider.transform.localPosition = transform.localPosition;
			_ballCollider.transform.DOScale(new Vector3(1, 1, 1), TWEEN_DURATION).OnComplete(() => {
				_ballController.IsBallInHole = false;
				// IsBallInHole is cleared first so a stop after the fall plays the end-movement
				// sound again.
				StartCoroutine(_ballController.MovingBallRoutine());

				LockController.Instance.UnLock(this);
			});
		}
	}
}
