/*
 * Turns one maze obstacle by a quarter turn through physics at a fixed speed. FixedUpdate steps it
 * until it passes the target angle and then snaps it there. Rotate starts a turn, or a turn back
 * to the last rest angle, and Reset turns toward a given angle; both only set the fields that
 * FixedUpdate reads. On arrival it saves the stage state and releases the LockController lock that
 * the stage took before starting.
 */
using UnityEngine;

namespace MG.Fishmaze
{
    [RequireComponent(typeof(Rigidbody2D))]
    public class MmgFishmazeObstaclesController : MonoBehaviour
    {
        private Rigidbody2D _rb2D;
        private MmgFishmazeStage _mgManager;
        private bool _isRotationAllowed = false;
        private float _degreesTurned = 0f;
        private int _newDegree;
        private int _direction;
        private int _startDegree;
        private bool _isResetPerforming;

        /// <summary>
        /// Degrees per second; at a 0.02 s fixed step, each tick turns 2 degrees.
        /// </summary>
        private const float ROTATION_SPEED = 100f;

        public Rigidbody2D Rb2D => _rb2D;

        public void Init(MmgFishmazeStage mgManager)
        {
            _mgManager = mgManager;
            _rb2D = GetComponent<Rigidbody2D>();
        }

        public void Rotate(int newDirection, bool toRotateBack)
        {
            _rb2D.centerOfMass = Vector3.zero;
            _degreesTurned = 0f;
            _direction = newDirection;
            if (toRotateBack)
            {
                _newDegree = _startDegree;
            }
            else
            {
                var oldDeg = _rb2D.rotation;
                // The current angle is first rounded to the nearest 10. For example, 87.6 becomes
                // 90, and with direction -1 the target is 0; the rounded 90 also becomes the angle
                // to return to.
                _rb2D.rotation = Mathf.Round(oldDeg / 10) * 10;
                _newDegree = (int)(_rb2D.rotation + 90 * _direction);
                _startDegree = (int)_rb2D.rotation;
            }
            _rb2D.freezeRotation = false;
            _isRotationAllowed = true;
        }

        public void Reset(int angle)
        {
            _rb2D.centerOfMass = Vector3.zero;
            _degreesTurned = 0f;
            _newDegree = angle;
            _direction = _rb2D.rotation > _newDegree ? -1 : 1;
            _isResetPerforming = true;
            _rb2D.freezeRotation = false;
            _isRotationAllowed = true;
        }

        void FixedUpdate()
        {
            if (_isRotationAllowed)
            {
                var tickMove = ROTATION_SPEED * Time.fixedDeltaTime;

                _degreesTurned += tickMove;
                _rb2D.MoveRotation(_rb2D.rotation + tickMove * _direction);
                if (_direction == 1 && _rb2D.rotation > _newDegree || _direction == -1 && _rb2D.rotation < _newDegree)
                {
                    _isRotationAllowed = false;
                    _rb2D.freezeRotation = true;

                    // A target of 360 or -360 is stored and applied as 0.
                    if (Mathf.Abs(_newDegree) == 360)
                        _newDegree = 0;

                    _startDegree = _newDegree;

                    _rb2D.rotation = _startDegree;

                    _mgManager.SaveState();
                    _isResetPerforming = false;
                    // The stage locked input before starting this turn, so the lock is released
                    // only after the final angle is snapped and saved.
                    LockController.Instance.UnLock(_mgManager);
                }
                else if (_degreesTurned > 95f && !_isResetPerforming)
                {
                    // This is reached when the target was not passed after more than 95 degrees of
                    // scheduled travel, for example when the body is blocked. The turn is then
                    // reversed back to _startDegree. Resets never take this branch.
                    _isRotationAllowed = false;
                    _rb2D.freezeRotation = true;

                    Rotate(-_direction, true);
                }
            }
        }
    }
}
