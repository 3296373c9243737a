/*
 * Runs a timing stage in which an indicator drifts from side to side and the player taps left and
 * right buttons to keep it near the center while a time bar fills. Update runs four steps each
 * frame: Movement eases the indicator and the background toward a target made of an oscillating
 * offset plus the tap impulse, TouchEdge reacts when the background reaches its clamp, FillTimer
 * grows or drains the bar, and CheckHit turns fill thresholds into hits. Progress lives in the
 * shared State, which UpdateState can restore and OnStateUpdate reports after each change. Init
 * must run before BeginStage, since it computes the edge distance and starting offset that
 * movement depends on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MG.Base;
using DG.Tweening;

public class FirstStageFightController : AMgStageController<FirstStageFightController.State>
{
    [SerializeField]
    private bool _needBackgroundMovement = true;
    [SerializeField]
    private float _cursorMovementSmoothing = 3;
    [SerializeField]
    private float _backgroundMovementSmoothing = 2;
    /// <summary>
    /// Half-width on the x axis, in world units, of the zone where the time bar fills; outside it
    /// the bar drains at the same rate.
    /// </summary>
    [SerializeField]
    private float _indicatorBounds = 80;

    [Header("Enemy health minimum on this stage")]
    [SerializeField]
    private float _minHealth = 0.5f;

    [Header("Enemy health maximum on this stage")]
    [SerializeField]
    private float _maxHealth = 1f;

    [SerializeField]
    private float _fillTime = 5f;

    [SerializeField]
    private SpriteRenderer _background;
    [SerializeField]
    private Transform _indicatorHolder;
    [SerializeField]
    private FightSkeletalAnimation _animation;
    [SerializeField]
    private Animator _beginAnimator;
    [SerializeField]
    private string _beginAnimation;

    [Header("Movement Buttons")]
    [SerializeField]
    private Button _moveLeft;
    [SerializeField]
    private Button _moveRight;

    [Header("Time Indicator")]
    [SerializeField]
    private Image _timeFill;

    [Header("Enemy health scale")]
    [SerializeField]
    private Image _enemyHealth;

    [SerializeField]
    [Header("PlayerHits")]
    private float[] _hitPoints;

    [Header("Animations")]
    [SerializeField]
    private string _playerHitAnimation;
    [SerializeField]
    private string _enemyHitAnimation;

    [Header("Sounds")]
    [SerializeField]
    private List<AudioClip> _playerHitSounds;
    [SerializeField]
    private AudioClip _enemyHit;
    [SerializeField]
    private AudioClip _clickSound;

    public override event Action<IMgStageState> OnStateUpdate;
    public override event Action OnStageCompleted;
    public override event Action OnStageFailed = delegate () { };

    /// <summary>
    /// Gap between screenDistance and the background half-width, set in Init; the background is
    /// clamped to this offset, and reaching it triggers TouchEdge.
    /// </summary>
    private float _cameraToEdgeDistance;
    private Vector3 _initialIndicatorPosition;
    /// <summary>
    /// Base target for the indicator, whose sign OscillatingMovement flips every 2 s; the
    /// background targets its negation.
    /// </summary>
    private Vector3 _movementPosition;
    /// <summary>
    /// Tap impulse added on top of _movementPosition, built by Move and decaying back toward zero.
    /// </summary>
    private Vector3 _movementVector;
    private bool _gameWon;
    /// <summary>
    /// Times the enemy hit animation has played; TouchEdge keeps it at most one above HitCount.
    /// </summary>
    private int _damageCount = 0;

    /// <summary>
    /// Positions are updated first so TouchEdge and FillTimer read this frame's positions, and
    /// CheckHit then sees the fill FillTimer has just written.
    /// </summary>
    private void Update()
    {
        Movement();
        TouchEdge();
        FillTimer();
        CheckHit();
    }

    private void CheckHit()
    {
        for (int i = 0; i < _hitPoints.Length; i++)
        {
            // HitCount only grows, so a threshold counts once even if the bar later drains below
            // it. With thresholds {0.3, 0.6, 0.9}, HitCount 0 and fill 0.7, i=0 and then i=1 both
            // fire in the same frame, leaving HitCount at 2.
            if (_state.HitCount < i + 1 && _timeFill.fillAmount > _hitPoints[i])
            {
                Hit();
                _state.HitCount++;
                OnStateUpdate?.Invoke(_state);
            }
        }
    }

    private void Hit()
    {
        // The hit sound is scheduled only when no animation is playing, so overlapping hits stay
        // silent; the animation always plays, and HitDelay lowers health once it ends.
        if (!_animation.IsAnimationPlaying)
            StartCoroutine(SoundDelay(_playerHitSounds[UnityEngine.Random.Range(0, _playerHitSounds.Count)], 0.8f));

        _animation.PlayAnimation(_playerHitAnimation, out float time, false);
        StartCoroutine(HitDelay(time));
    }

    private void FillTimer()
    {
        // Unity clamps Image.fillAmount to 0..1, so repeated increments land exactly on 1 and the
        // else branch can run.
        if (_timeFill.fillAmount < 1)
        {
            if (Mathf.Abs(_indicatorHolder.transform.position.x) < _indicatorBounds)
                _timeFill.fillAmount += Time.deltaTime * 1 / _fillTime;
            else
                _timeFill.fillAmount -= Time.deltaTime * 1 / _fillTime;

            _state.FillAmount = _timeFill.fillAmount;
            OnStateUpdate?.Invoke(_state);
        }
        else
        {
            // _gameWon keeps StageComplete from running again on later frames while the bar stays
            // at 1.
            if (!_gameWon)
                StageComplete();
        }
    }

    private void StageComplete()
    {
        _gameWon = true;
        _state.FillAmount = _timeFill.fillAmount = 1;
        OnStateUpdate?.Invoke(_state);
        // StopAllCoroutines ends OscillatingMovement, any Move, and pending sound and HitDelay
        // coroutines; zeroing the impulse and the x offset then eases both the indicator and the
        // background back to the center.
        StopAllCoroutines();
        _movementVector = Vector3.zero;
        _movementPosition.x = 0;
        OnStageCompleted?.Invoke();
    }

    private void TouchEdge()
    {
        // Fires when the background's x offset from the camera reaches the distance Movement
        // clamps it to; the _damageCount check allows one enemy hit before the first counted hit
        // and one more per counted hit.
        if(Mathf.Abs(CameraController.Instance.Camera.transform.position.x - _background.transform.position.x) >= _cameraToEdgeDistance && _damageCount <= _state.HitCount)
        {
            if (!_animation.IsAnimationPlaying)
                StartCoroutine(SoundDelay(_enemyHit, 0.5f));

            _animation.PlayAnimation(_enemyHitAnimation, out float time, false);
            _damageCount++;
        }
    }

    private IEnumerator SoundDelay(AudioClip clip, float delay)
    {
        yield return new WaitForSeconds(delay);
        AudioSystem.Instance.PlayEffectSound(clip);
    }

    private IEnumerator HitDelay(float time)
    {
        yield return new WaitForSeconds(time);
        SetEnemyHealth(_state.HitCount, 0.4f);
    }

    private void Movement()
    {
        // Lerp with t = deltaTime × smoothing covers a share of the remaining gap each frame, so
        // the indicator eases toward its target instead of jumping; y is then pinned to its
        // starting height.
        Vector3 result = Vector3.Lerp(_indicatorHolder.position, _movementPosition + _movementVector, Time.deltaTime * _cursorMovementSmoothing);
        result.y = _initialIndicatorPosition.y;
        // ClampMagnitude limits the whole position vector, not just x, to three times the edge
        // distance.
        _indicatorHolder.position = Vector3.ClampMagnitude(result, _cameraToEdgeDistance * 3);

        if (_needBackgroundMovement)
        {
            // The background moves opposite to the indicator and is clamped to
            // _cameraToEdgeDistance, which is exactly the offset TouchEdge tests for.
            Vector3 backgroundResult = Vector3.Lerp(_background.transform.position, -(_movementPosition + _movementVector), Time.deltaTime * _backgroundMovementSmoothing);
            _background.transform.position = Vector3.ClampMagnitude(backgroundResult, _cameraToEdgeDistance);
        }
    }

    public void MoveLeft()
    {
        if (_gameWon) return;
        AudioSystem.Instance.PlayEffectSound(_clickSound);
        StopCoroutine(Move(true));
        StopCoroutine(Move(false));
        // Each tap starts a Move coroutine that adds a 100-unit leftward impulse.
        StartCoroutine(Move(false));
    }

    public void MoveRight()
    {
        if (_gameWon) return;
        AudioSystem.Instance.PlayEffectSound(_clickSound);
        StopCoroutine(Move(true));
        StopCoroutine(Move(false));
        StartCoroutine(Move(true));
    }

    private IEnumerator Move(bool isRight)
    {
        // Impulses add up and are then capped at 180: two right taps from rest give 200, clamped
        // to 180.
        _movementVector += isRight ? Vector3.right * 100 : Vector3.left * 100;

        _movementVector = Vector3.ClampMagnitude(_movementVector, 180);

        // Stepping by 0.1 in float rarely hits exactly 0, so the loop stops within one step of
        // zero. Only the final assignment guarantees a clean zero.
        while (Vector3.Distance(_movementVector, Vector3.zero) > 0.1f)
        {
            _movementVector.x = _movementVector.x > 0 ? (_movementVector.x - 0.1f) : (_movementVector.x + 0.1f);
            yield return new WaitForSeconds(0.1f);
        }

        _movementVector = Vector3.zero;
    }

    private IEnumerator OscillatingMovement()
    {
        yield return new WaitForSeconds(2);
        // Flipping the sign swings the base target between plus and minus 1.1 times the edge
        // distance every 2 s; the coroutine restarts itself, so it runs until StopAllCoroutines or
        // deactivation.
        _movementPosition = -_movementPosition;
        yield return new WaitForSeconds(2);
        _movementPosition = -_movementPosition;

        StartCoroutine(OscillatingMovement());
    }

    private void OnDestroy()
    {
        _moveLeft.onClick.RemoveAllListeners();
        _moveRight.onClick.RemoveAllListeners();
    }

    public override void Init()
    {
        // screenDistance is a fixed multiple of the camera's orthographic size.
        float screenDistance = 1.7786459f * CameraController.Instance.Camera.orthographicSize;
        _initialIndicatorPosition = _indicatorHolder.transform.position;
        _cameraToEdgeDistance = Mathf.Abs(screenDistance - (_background.size.x / 2));
        // The start offset is 10% beyond the edge distance, so without taps the background's
        // target lies past its clamp and it settles at the offset TouchEdge reacts to.
        _movementPosition = Vector3.right * _cameraToEdgeDistance * 1.1f;
        _moveLeft.onClick.AddListener(MoveLeft);
        _moveRight.onClick.AddListener(MoveRight);
    }

    public override IMgStageState GetDefaultState()
    {
        return new State
        {
            FillAmount = 0
        };
    }

    public override void BeginStage(Action onComplete)
    {
        gameObject.SetActive(true);
        base.BeginStage(onComplete);
        StartCoroutine(OscillatingMovement());

        // A fresh stage (FillAmount 0) plays the intro from its start; a resumed one jumps to
        // normalized time 1, the final frame.
        if (_beginAnimator != null && _state.FillAmount == 0 && _beginAnimator.TryGetComponent(out Animator beginningAnimator))
        {
            beginningAnimator.enabled = true;

            float animatorTime = Array.Find(beginningAnimator.runtimeAnimatorController.animationClips, clip => clip.name == _beginAnimation).length;
            beginningAnimator.Play(_beginAnimation, 0, 0);
        }
        else if(_beginAnimator != null)
            _beginAnimator.Play(_beginAnimation, 0, 1);
    }

    public override void SetVisibleForReset(bool isVisible, Action onComplete)
    {
        onComplete?.Invoke();
    }

    public override void EndStage(Action onComplete)
    {
        gameObject.SetActive(false);
        base.EndStage(onComplete);
    }

    public override bool CheckWin()
    {
        // StageComplete writes 1 into the state, so a completed stage always passes this check.
        return _state.FillAmount >= 1;
    }

    public override IEnumerator Skip(bool isChained)
    {
        // Completes at once, then waits one second before the iteration ends.
        StageComplete();
        yield return new WaitForSeconds(1);
    }

    public override void UpdateState(State state)
    {
        // Restores saved progress: the restored HitCount keeps CheckHit from replaying hits
        // already counted, and health is set with no tween.
        _state = state;
        _timeFill.fillAmount = _state.FillAmount;
        SetEnemyHealth(_state.HitCount);
    }

    private void SetEnemyHealth(int hits, float time = 0)
    {
        if (_enemyHealth == null) return;

        // Health falls linearly from max to min as hits grow: with 0.5, 1 and three hit points,
        // one hit gives 0.5 + 0.5×2/3 ≈ 0.83; DOTween animates the fill over time seconds, which
        // is 0 when restoring.
        float healthValue =  _minHealth + (((_maxHealth - _minHealth) * (_hitPoints.Length - hits)) / _hitPoints.Length);
        _enemyHealth.DOFillAmount(healthValue, time);
    }

    public class State : IMgStageState
    {
        /// <summary>
        /// Mirror of the time bar's fill, from 0 to 1.
        /// </summary>
        public float FillAmount;
        /// <summary>
        /// Count of hitPoints thresholds already passed.
        /// </summary>
        public int HitCount;
    }
}
