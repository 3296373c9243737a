/*
 * Runs a tap-timing stage in which a target point tweens up and down in a loop, and each tap on
 * the click area counts as a hit only while the target's y lies within _yClickBounds of zero. A
 * counted hit plays the player hit animation and stores the new count in State; once the animation
 * ends, HitDelay lowers enemy health and checks for the win. A miss plays the enemy hit animation
 * instead. Init must run before BeginStage, because it sets the tween's end point and registers
 * the tap listener.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using MG.Base;
using DG.Tweening;
using System.Collections.Generic;

public class SecondStageFightController : AMgStageController<SecondStageFightController.State>
{
    [SerializeField]
    private int _hitsToWin = 3;

    [SerializeField]
    [Header("Main Settings")]
    private Image _targetPoint;
    [SerializeField]
    private Button _clickArea;
    [SerializeField]
    private FightSkeletalAnimation _animation;
    [SerializeField]
    private float _yClickBounds = 100;

    [SerializeField]
    [Header("Enemy health scale")]
    private Image _enemyHealth;

    [Header("Enemy health minimum on this stage")]
    [SerializeField]
    private float _minHealth = 0;

    [Header("Enemy health maximum on this stage")]
    [SerializeField]
    private float _maxHealth = 0.5f;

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
    private AudioClip _secondStageStart;
    [SerializeField]
    private AudioClip _clickSound; 

    [SerializeField]
    private Animator _animatorFromFirstStage;
    [SerializeField]
    private string _animationFromFirstStage;

    public override event Action<IMgStageState> OnStateUpdate;
    public override event Action OnStageCompleted;
    public override event Action OnStageFailed = delegate () { };

    /// <summary>
    /// Working hit counter, kept equal to _state.HitCount by PointCatch, Skip and UpdateState.
    /// </summary>
    private int _hitCount = 0;
    private bool _stageWon = false;
    /// <summary>
    /// End point of the looping tween: the target's starting position with y set to -200.
    /// </summary>
    private Vector3 _movePoint;


    private void PointCatch()
    {
        // Taps are ignored during any animation, including the one started by the previous hit, so
        // hits cannot stack faster than the animation plays.
        if(!_stageWon && !_animation.IsAnimationPlaying)
        {
            AudioSystem.Instance.PlayEffectSound(_clickSound);
            if (Mathf.Abs(_targetPoint.transform.position.y) < _yClickBounds)
            {
                _hitCount++;
                StartCoroutine(SoundDelay(_playerHitSounds[UnityEngine.Random.Range(0, _playerHitSounds.Count)], 0.8f));

                _animation.PlayAnimation(_playerHitAnimation, out float time, false);

                _state.HitCount = _hitCount;
                OnStateUpdate?.Invoke(_state);
                StartCoroutine(HitDelay(time));
            }
            else
            {
                if (!_animation.IsAnimationPlaying)
                    StartCoroutine(SoundDelay(_enemyHit, 0.5f));

                _animation.PlayAnimation(_enemyHitAnimation, out float time, false);
            }
        }
    }

    private IEnumerator SoundDelay(AudioClip clip, float delay)
    {
        yield return new WaitForSeconds(delay);
        AudioSystem.Instance.PlayEffectSound(clip);
    }

    private void Win()
    {
        _stageWon = true;
        // Kills the looping tween and sends the target toward y 0 over one second.
        _movePoint.y = 0;
        _targetPoint.transform.DOKill();
        _targetPoint.transform.DOMove(_movePoint, 1).SetEase(Ease.InOutSine);
        _animation.StopAllCoroutines();
        OnStageCompleted?.Invoke();
        _clickArea.onClick.RemoveAllListeners();
        gameObject.SetActive(false);
    }

    public override void Init()
    {
        _movePoint = _targetPoint.transform.position;
        _movePoint.y = -200;

        _clickArea.onClick.AddListener(PointCatch);
        AudioSystem.Instance.PlayEffectSound(_secondStageStart);
    }

    public override IMgStageState GetDefaultState()
    {
        return new State
        {
            HitCount = 0
        };
    }

    public override void BeginStage(Action onComplete)
    {
        gameObject.SetActive(true);
        // Yoyo with -1 loops moves the target between its start and _movePoint endlessly, two
        // seconds each way, until DOKill.
        _targetPoint.transform.DOMove(_movePoint, 2).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo);
        base.BeginStage(onComplete);

        if (_animatorFromFirstStage != null)
        {
            // Shows the first stage's intro animator at normalized time 1, its final frame.
            _animatorFromFirstStage.Play(_animationFromFirstStage, 0, 1);
        }

    }

    public override void SetVisibleForReset(bool isVisible, Action onComplete)
    {
        _animation.PlayAnimation(_enemyHitAnimation, out float time, false);
        onComplete?.Invoke();
    }

    public override bool CheckWin()
    {
        return _state.HitCount >= _hitsToWin;
    }

    public override IEnumerator Skip(bool isChained)
    {
        // Jumps the count to the win total and reports it, then wins after a one-second wait.
        _state.HitCount = _hitCount = _hitsToWin;
        OnStateUpdate?.Invoke(_state);
        yield return new WaitForSeconds(1);
        Win();
    }

    public override void UpdateState(State state)
    {
        _state = state;
        // Resyncs the working counter so the next hit continues from the restored count.
        _hitCount = _state.HitCount;
        SetEnemyHealth(_state.HitCount);
    }

    private void OnDestroy()
    {
        _clickArea.onClick.RemoveAllListeners();
        _targetPoint.transform.DOKill();
    }

    private IEnumerator HitDelay(float time)
    {
        yield return new WaitForSeconds(time);
        SetEnemyHealth(_state.HitCount, 0.4f);

        // The win check runs after the animation, so the last hit plays fully before Win
        // deactivates the stage.
        if (CheckWin())
            Win();
    }

    private void SetEnemyHealth(int hits, float time = 0)
    {
        if (_enemyHealth == null) return;

        // With the defaults 0, 0.5 and three hits, one hit gives 0.5×2/3 ≈ 0.33 and three hits
        // give 0, continuing from where the first stage's default range ends at 0.5.
        float healthValue = _minHealth + (((_maxHealth - _minHealth) * (_hitsToWin - hits)) / _hitsToWin);
        _enemyHealth.DOFillAmount(healthValue, time);
    }

    public class State : IMgStageState
    {
        /// <summary>
        /// Counted hits so far; CheckWin compares this with _hitsToWin.
        /// </summary>
        public int HitCount;
    }
}
