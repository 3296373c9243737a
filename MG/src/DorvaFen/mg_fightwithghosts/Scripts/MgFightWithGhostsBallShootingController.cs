using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Utilities;

namespace DorvaFen.mg_fightwithghosts.Scripts
{
    /// <summary>
    /// Handle creation and shooting a player balls in "Fight with ghosts"
    /// </summary>
    public class MgFightWithGhostsBallShootingController : MonoBehaviour
    {
        /// <summary>
        /// Length of the balls shot
        /// </summary>
        [SerializeField]
        private int _distanceToTravel = 10000;

        /// <summary>
        /// Speed of pointer rotation around the player
        /// </summary>
        [SerializeField]
        private float _rotationSpeed = 25f;

        /// <summary>
        /// Ball spawn for player
        /// </summary>
        [SerializeField]
        private MgFightWithGhostsSpawnController _spawnController;

        /// <summary>
        /// End player's gun position
        /// </summary>
        [SerializeField]
        private Transform _gundEndTransform;

        /// <summary>
        /// Touch area for player shot
        /// </summary>
        [SerializeField]
        private PointerEventsHandler _inputArea;

        /// <summary>
        /// Parent GO with dot images color sprite
        /// </summary>
        [SerializeField]
        private GameObject _light;

        /// <summary>
        /// Sprite for image states by color - green
        /// </summary>
        [SerializeField]
        private Sprite _greenLight;

        /// <summary>
        /// Sprite for image states by color - blue
        /// </summary>
        [SerializeField]
        private Sprite _blueLight;

        /// <summary>
        /// Sprite for image states by color - yellow
        /// </summary>
        [SerializeField]
        private Sprite _yellowLight;

        /// <summary>
        /// Parent GO with arrow color sprite
        /// </summary>
        [SerializeField]
        private GameObject _arrow;

        /// <summary>
        /// Sprite for image states by color - green
        /// </summary>
        [SerializeField]
        private Sprite _greenArrow;

        /// <summary>
        /// Sprite for image states by color - blue
        /// </summary>
        [SerializeField]
        private Sprite _blueArrow;

        /// <summary>
        /// Sprite for image states by color - yellow
        /// </summary>
        [SerializeField]
        private Sprite _yellowArrow;

        /// <summary>
        /// Dot image at the end of the arrow
        /// </summary>
        [SerializeField]
        private Image _arrowLight;

        /// <summary>
        /// Arrow dot sprite for image states by color - green
        /// </summary>
        [SerializeField]
        private Sprite _greenArrowLight;

        /// <summary>
        /// Arrow dot sprite for image states by color - blue
        /// </summary>
        [SerializeField]
        private Sprite _blueArrowLight;

        /// <summary>
        /// Arrow dot sprite for image states by color - yellow
        /// </summary>
        [SerializeField]
        private Sprite _yellowArrowLight;

        /// <summary>
        /// The image of the arrow
        /// </summary>
        private Image _arrowImage;

        /// <summary>
        /// The image of the dots
        /// </summary>
        private Image _lightImage;

        /// <summary>
        /// Fly dot animation tween
        /// </summary>
        private Tween _tween;

        /// <summary>
        /// Is the dot flying
        /// </summary>
        private bool _isShooting;

        /// <summary>
        /// Current player ball
        /// </summary>
        private MgFightWithGhostsBall _currentPlayerBall;

        /// <summary>
        /// Time to run dots for a certain distance
        /// </summary>
        private const float TWEEN_TIME = 15f;

        /// <summary>
        /// Start dots' angle
        /// </summary>
        private float _startAngle;

        /// <summary>
        /// Is the dot rotating?
        /// </summary>
        private bool _isRotating;

        /// <summary>
        /// Direction of the shot
        /// </summary>
        private Vector3 _direction;

        /// <summary>
        /// Sound on click sound
        /// </summary>
        private AudioClip _clickSound;

        /// <summary>
        /// Initialize fields
        /// </summary>
        public void Init(AudioClip clickSound)
        {
            // Shows the aim dots and arrow at once; rotation starts enabled so the pointer follows
            // the cursor before any enter event arrives.
            _light.SetActive(true);
            _arrow.SetActive(true);
            _isRotating = true;

            _arrowImage = _arrow.GetComponent<Image>();
            _lightImage = _light.GetComponent<Image>();

            // Must run after both images are cached above, because SetNewBall writes sprites into
            // them.
            SetNewBall();

            _inputArea.gameObject.SetActive(true);

            _inputArea.OnMouseClick += Shoot;
            // Aim only follows the cursor while it is over the input area; leaving freezes the
            // pointer at its last angle.
            _inputArea.OnMouseEnter += handler => { _isRotating = true; };
            _inputArea.OnMouseExit += handler => { _isRotating = false; };
            // Seeds the angle RotateLight measures from, so the first frame turns by the
            // difference to the cursor rather than from zero.
            _startAngle = _light.transform.rotation.eulerAngles.z;

            _clickSound = clickSound;
        }

        /// <summary>
        /// Rotate ball on idle
        /// </summary>
        private void FixedUpdate()
        {
            // Rotation uses Time.fixedDeltaTime, so it has to run in FixedUpdate to keep the turn
            // rate frame-independent.
            if (_isRotating)
                RotateLight();
        }

        /// <summary>
        /// Shot
        /// </summary>
        private void Shoot(PointerEventsHandler handler)
        {
            // A click while a ball is still flying, or while the game controller has set the
            // shooting state, is ignored.
            if (!_isShooting)
                ShootBall();
        }

        /// <summary>
        /// Set is stop or continue to shot ball
        /// </summary>
        public void SetShootingState(bool state)
        {
            // The game controller sets this every fixed step: true while paused or while the chain
            // is settling, false during normal movement.
            _isShooting = state;
        }

        /// <summary>
        /// Stop shooting into ball chain
        /// </summary>
        public void StopShooting()
        {
            // Killing the flight tween first stops its OnUpdate from spawning a new ball after
            // shooting has been stopped.
            _tween.Kill();
            _currentPlayerBall.gameObject.SetActive(false);
            _light.SetActive(false);
            _arrow.SetActive(false);
            _inputArea.gameObject.SetActive(false);
            // Only the click handler is removed; the enter and exit lambdas stay subscribed and
            // cannot be removed because they are anonymous.
            _inputArea.OnMouseClick -= Shoot;
        }

        /// <summary>
        /// Slides the current player ball to a world position over deltaMove seconds, then calls
        /// completeMove; used to seat a ball in the chain.
        /// </summary>
        public void MoveCurrentBallToPosition(Action completeMove, Vector3 position, float deltaMove)
        {
            DOTween.Sequence()
                .Append(_currentPlayerBall.transform.DOMove(position, deltaMove))
                .AppendCallback(() => { completeMove?.Invoke(); });
        }

        /// <summary>
        /// Get the color for the dot and get a new ball
        /// </summary>
        private void SetNewBall()
        {
            _light.SetActive(true);
            _arrow.SetActive(true);

            // Each call instantiates a new player ball; the colour cycles through the enum in
            // order rather than being random.
            _currentPlayerBall = _spawnController.GetPlayerBall();

            // Only Blue, Green and Yellow have sprites; any other colour leaves the previous
            // ball's sprites in place.
            switch (_currentPlayerBall.GetColor)
            {
                case BallColor.Blue:
                    _lightImage.sprite = _blueLight;
                    _arrowImage.sprite = _blueArrow;
                    _arrowLight.sprite = _blueArrowLight;

                    break;
                case BallColor.Green:
                    _lightImage.sprite = _greenLight;
                    _arrowImage.sprite = _greenArrow;
                    _arrowLight.sprite = _greenArrowLight;

                    break;
                case BallColor.Yellow:
                    _lightImage.sprite = _yellowLight;
                    _arrowImage.sprite = _yellowArrow;
                    _arrowLight.sprite = _yellowArrowLight;

                    break;
            }

            // Parenting to the gun end makes the ball follow the launcher until it is fired.
            _currentPlayerBall.transform.SetParent(_gundEndTransform);
            _currentPlayerBall.transform.position = _gundEndTransform.position;
        }

        /// <summary>
        /// Shot the ball
        /// </summary>
        private void ShootBall()
        {
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_clickSound);

            // Set before the tween starts so a second click in the same frame cannot fire twice.
            _isShooting = true;

            _tween = null;
            // Locks input elsewhere for the flight; every exit path below must call UnLock or the
            // lock stays held.
            LockController.Instance.Lock(this);
            // The ball is sent a fixed distance along the aim, far enough to leave the screen; the
            // flight ends early on hit or exit, not on arrival.
            var targetPosition = _currentPlayerBall.transform.position + _direction.normalized * _distanceToTravel;

            // The pointer sprite faces up at zero, so 90 degrees is removed to align the ball with
            // the aim direction.
            _currentPlayerBall.transform.eulerAngles =
                new Vector3(0, 0, _light.transform.rotation.eulerAngles.z - 90);
            // Linear ease keeps a constant speed of _distanceToTravel / TWEEN_TIME units per
            // second, 10000 / 15 ≈ 667 by default.
            _tween = _currentPlayerBall.transform.DOMove(targetPosition, TWEEN_TIME)
                .SetEase(Ease.Linear)
                .OnUpdate(() =>
                {
                    var screenPos =
                        StaticInstance<CameraController>.Instance.Camera.WorldToScreenPoint(_currentPlayerBall.transform
                            .position);

                    // A ball whose type is no longer PlayerBall has been taken into the chain by a
                    // collision, so the launcher reloads and unlocks.
                    if (_currentPlayerBall.GetBallType != BallType.PlayerBall)
                    {
                        _currentPlayerBall.transform.SetParent(_spawnController.transform);

                        SetNewBall();
                        _isShooting = false;
                        _tween.Kill();
                        LockController.Instance.UnLock(this);
                    }

                    // While the ball is still inside the screen rectangle, keep flying.
                    if (screenPos.y >= 0 && screenPos.y <= Screen.height && screenPos.x >= 0 &&
                        screenPos.x <= Screen.width)
                        return;

                    // A ball that left the screen without hitting anything goes back to the pool,
                    // and the launcher reloads.
                    _spawnController.PushBall(_currentPlayerBall);
                    _isShooting = false;

                    SetNewBall();
                    _tween.Kill();
                    LockController.Instance.UnLock(this);
                });

            // Aim visuals stay hidden during flight; SetNewBall shows them again.
            _arrow.SetActive(false);
            _light.SetActive(false);
        }

        /// <summary>
        /// Ball rotation around end gun position
        /// </summary>
        private void RotateLight()
        {
            var mousePos = Helpers.GetMouseWorldPosition();
            // Flattened to the 2D plane so the aim angle ignores camera depth.
            mousePos.z = 0;
            _direction = mousePos - _gundEndTransform.position;
            float angle = Mathf.Atan2(_direction.y, _direction.x) * Mathf.Rad2Deg;
            // DeltaAngle takes the shortest signed turn, so crossing ±180° does not spin the long
            // way. Example: from 170° to -170°, the turn is +20°, scaled by speed and step; with
            // 25 and a 0.02 s step the factor is 0.5, giving +10° per step.
            var difAngles = Mathf.DeltaAngle(_startAngle, angle) * _rotationSpeed * Time.fixedDeltaTime;

            _light.transform.RotateAround(_gundEndTransform.position, Vector3.forward, difAngles);
            // Re-reads the actual angle so the next step eases toward the cursor from where the
            // pointer really is.
            _startAngle = _light.transform.rotation.eulerAngles.z;
        }
    }
}
