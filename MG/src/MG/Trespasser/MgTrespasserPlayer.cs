/*
 * Drives the player character, which the user drags sideways and drops at a ladder to climb one
 * floor. A press registers it as the stage's picked object and starts MovePlayer, which follows
 * the pointer's x within two range transforms. The next press calls TryClimbLadder; near a slot
 * holding a ladder, this runs a climb tween that ends in StageController.MoveToNextFloor. A
 * projectile trigger costs health through StageController.TakeHit unless HitLocked is set, both by
 * the one-second LockHit window and by the climb. StageController must be assigned before any
 * press or hit.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Utilities;

namespace MG.Trespasser
{
    public class MgTrespasserPlayer : MonoBehaviour, IPointerDownHandler
    {
        /// <summary>
        /// World-space x limits for dragging.
        /// </summary>
        [SerializeField]
        private Transform _leftRangeTransform, _rightRangeTransform;

        [SerializeField]
        private Animator _setAnimator;

        [SerializeField, Header("Animation Keys")]
        private string _winAnimKey, _loseAnimKey;

        /// <summary>
        /// Height of one floor: the climb rises this far above the slot, and the stage scales it by
        /// floor level.
        /// </summary>
        [SerializeField]
        private float _moveDistance = 100;

        public MgTrespasserStage StageController { get; set; }
        public float MoveDistance { get { return _moveDistance; } }
        /// <summary>
        /// Captured in Awake, before the stage lifts the player by its floor level; the stage's
        /// reset tweens back here.
        /// </summary>
        public Vector3 InitialPosition { get; private set; }

        private bool _isHeld;
        private Coroutine _moveCoroutine;

        private Sequence _climbSequence;
        public bool HitLocked { get; set; }

        private void Awake()
        {
            InitialPosition = transform.position;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (_isHeld)
            {
                return;
            }

            TakePlayer();
        }

        private void OnTriggerEnter2D(Collider2D col)
        {
            // Ignores anything that is not a projectile, and any projectile that arrives while
            // hits are locked.
            if (!col.gameObject.GetComponent<MgTrespasserProjectile>() || HitLocked)
            {
                return;
            }

            // Kills the projectile's fall tween before destroying it.
            col.gameObject.transform.DOKill();
            Destroy(col.gameObject);
            StartCoroutine(LockHit());
            StageController.TakeHit();
            _setAnimator.Play("get_hit");
        }

        private IEnumerator LockHit()
        {
            HitLocked = true;
            yield return new WaitForSeconds(1f);
            // After the second, the lock stays on only if a climb is still running.
            HitLocked = _climbSequence != null && _climbSequence.IsActive();
            yield break;
        }

        private void TakePlayer()
        {
            // Blocks the pickup while a ladder or the player is already picked.
            if (StageController.IsObjectPicked)
            {
                return;
            }

            _isHeld = true;
            StageController.SetPickedPlayer(this);
            _moveCoroutine = StartCoroutine(MovePlayer());
        }

        private void TryClimbLadder()
        {
            // Releasing stops the drag coroutine; HitLocked is set here for the climb.
            ReleasePlayer();
            MgTrespasserLadderSlot closestLadder = StageController.GetClosestLadder(transform);
            if (closestLadder == null)
            {
                _setAnimator.Play("idle");
                return;
            }

            _setAnimator.Play("climb_the_ladder");
            // Locks input with this player as the key until the climb's callback unlocks it.
            LockController.Instance.Lock(this);
            HitLocked = true;
            _climbSequence = DOTween.Sequence();

            Vector3 targetSortPosition = new Vector3(closestLadder.transform.position.x, transform.position.y, transform.position.z);
            // First aligns x with the slot at the current height in 0.2 s. Then it rises to the
            // slot position plus _moveDistance in 1 s; with 100, it ends 100 units above the slot.
            _climbSequence.Append(transform.DOMove(targetSortPosition, 0.2f)).
                Append(transform.DOMove(closestLadder.transform.position + Vector3.up * _moveDistance, 1f)).
                AppendCallback(() =>
                {
                    _setAnimator.Play("idle");
                    LockController.Instance.UnLock(this);
                    HitLocked = false;
                    StageController.MoveToNextFloor();
                });

            _climbSequence.Play();
        }

        public void ReleasePlayer()
        {
            // Releasing mid-climb kills the sequence, so its callback never runs and
            // MoveToNextFloor is skipped.
            if (_climbSequence != null && _climbSequence.IsActive())
            {
                _climbSequence.Kill();
                _climbSequence = null;
            }

            StageController.SetPickedPlayer(null);
            _isHeld = false;
            // Ends only the drag coroutine, so a pending LockHit still clears HitLocked.
            if (_moveCoroutine != null)
            {
                StopCoroutine(_moveCoroutine);
                _moveCoroutine = null;
            }
        }

        private IEnumerator MovePlayer()
        {
            int frame = 0;
            float lastPositionX = Helpers.GetPointerPosition().x;
            while (_isHeld)
            {
                Vector2 pointerPosition = Helpers.GetPointerPosition();

                // Picks the run direction from the pointer's x change over 30 frames. On the first
                // pass the change is 0, so idle plays.
                if (frame % 30 == 0)
                {
                    float step = pointerPosition.x - lastPositionX;
                    if (step > 0)
                    {
                        _setAnimator.Play("run_to_right");
                    }
                    else if (step < 0)
                    {
                        _setAnimator.Play("run_to_left");
                    }
                    else
                    {
                        _setAnimator.Play("idle");
                    }

                    frame = 0;
                    lastPositionX = pointerPosition.x;
                }

                // The pointer's screen position is converted to world x through the camera, then
                // clamped to the range transforms.
                float x = Mathf.Clamp(StaticInstance<CameraController>.Instance.Camera.ScreenToWorldPoint(pointerPosition).x,
                    _leftRangeTransform.position.x,
                    _rightRangeTransform.position.x);
                transform.position = new Vector3(x, transform.position.y, transform.position.z);

                frame++;
                // Yields before checking the press, so the press that picked the player up is not
                // also read as a drop.
                yield return null;
                if (Pointer.current.press.wasPressedThisFrame)
                {
                    TryClimbLadder();
                    yield break;
                }
            }

            yield break;
        }

        /// <summary>
        /// Tweens toward movePoint over one second without touching the drag or hit state.
        /// </summary>
        public void SkipMove(Vector3 movePoint)
        {
            transform.DOMove(movePoint, 1f);
        }

        public void Win()
        {
            _setAnimator.Play(_winAnimKey);
        }

        public void Lose()
        {
            _setAnimator.Play(_loseAnimKey);
        }
    }
}
