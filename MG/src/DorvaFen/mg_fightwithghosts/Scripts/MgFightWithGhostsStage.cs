/*
 * Runs a ghost-fighting stage as a series of turns, each with its own skeleton animations, canvas
 * group and hit points. Init subscribes to the game controller, which reports ball hits and path
 * ends. A correct hit lowers the current ghost's hit points, while a wrong hit or a path end plays
 * a ghost attack. Using every allowed shot with the ghost still alive resets the turn. When hit
 * points reach zero, the turn index advances and is published through OnStateUpdate, and then
 * either the next turn's view fades in or, after the last turn, the stage completes. The turn
 * index lives in _state.CurrentTurn and is mirrored in _currentTurn, which SetVisibleForReset
 * saves and restores.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MG.Base;
using UnityEngine;
using UnityEngine.UI;
using Random = System.Random;

namespace DorvaFen.mg_fightwithghosts.Scripts
{
    public class MgFightWithGhostsStage : AMgStageController<MgFightWithGhostsStage.State>
    {
        /// <summary>
        /// Indexed by turn number. A CurrentTurn equal to Count means every turn is done.
        /// </summary>
        [SerializeField] private List<Turn> _turns;

        /// <summary>
        /// Shots allowed per turn before the turn resets if the ghost still has hit points.
        /// </summary>
        [SerializeField] private int _maxPlayerShotCount;

        [SerializeField]
        private MgFightWithGhostsGameController _gameController;

        [SerializeField]
        private MgFightWithGhostsBallShootingController _shootingController;

        [SerializeField] private CanvasGroup _balls;

        /// <summary>
        /// One fill per hit-point slot, filled from the end of the array (see UpdateProgressBar).
        /// </summary>
        [SerializeField]
        private GameObject[] _progressBarHpFills;

        /// <summary>
        /// One marker per turn, switched to the green sprite once that turn is beaten.
        /// </summary>
        [SerializeField]
        private Image[] _progressBarTotalHps;

        [SerializeField]
        private Sprite _greenBall;

        [SerializeField]
        private GameObject _dangerScreen;

        [SerializeField]
        private List<Animations> _animations;

        [SerializeField]
        private AudioClip _clickSound;

        [SerializeField]
        private List<AudioClip> _attackSounds;

        [SerializeField]
        private AudioClip _ghostDissapearSound;

        [SerializeField]
        private AudioClip _hitSound;

        /// <summary>
        /// Shots fired this turn. It is zeroed by ResetTurn, by SetVisibleForReset and when a new
        /// turn starts.
        /// </summary>
        private int _currentPlayerShoutCount;
        private int _currentEnemyHealthPointsCount;

        /// <summary>
        /// Copy of the turn index. It is saved when the stage is hidden for a reset, written back
        /// when the stage is shown again, and incremented alongside _state.CurrentTurn on each
        /// kill.
        /// </summary>
        private int _currentTurn = 0;
        private float TWEEN_TIME = 0.5f;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed;

        public override void Init()
        {
            _gameController.OnPathEnd += ResetWithGhostsAttack;
            _gameController.OnBallHit += CheckBallHit;
            // With no shared animations there is nothing to link, so the per-turn linking below is
            // skipped.
            if (_animations.Count == 0)
                return;

            foreach (var animations in _animations)
            {
                animations.Init();
            }

            foreach (var turn in _turns)
            {
                foreach (var turnSkeletonAnimation in turn.SkeletonAnimations)
                {
                    // List.Find returns null when no shared entry uses the same skeleton, and that
                    // null is what SetAnimations receives.
                    var main = _animations.Find(
                        x => x.Skeleton == turnSkeletonAnimation.Skeleton);
                    turnSkeletonAnimation.SetAnimations(main);
                }
            }
        }

        public override IMgStageState GetDefaultState()
        {
            return new State
            {
                CurrentTurn = 0,
            };
        }

        public override void BeginStage(Action onComplete)
        {
            // A state already past the last turn, for example a restored one, only fills the
            // progress bar and pauses play, without showing any turn.
            if (CheckWin())
            {
                UpdateProgressBar();
                _gameController.SetPauseState(true);
                base.BeginStage(onComplete);

                return;
            }

            _gameController.SetCurrentTurn(_state.CurrentTurn);

            // Loads the current ghost's full hit points before the bar is drawn.
            _currentEnemyHealthPointsCount = _turns[_state.CurrentTurn].HealthPoints;
            UpdateProgressBar();

            _gameController.Init();
            _shootingController.Init(_clickSound);

            foreach (var turnSkeletonAnimation in _turns[_state.CurrentTurn].SkeletonAnimations)
            {
                turnSkeletonAnimation.Skeleton.gameObject.SetActive(true);
                turnSkeletonAnimation.SetStaticAnimation();
            }

            _turns[_state.CurrentTurn].CanvasGroup.gameObject.SetActive(true);
            _balls.gameObject.SetActive(true);

            // Both the balls and the turn's group fade in to full opacity over TWEEN_TIME.
            _balls.DOFade(1, TWEEN_TIME);
            _turns[_state.CurrentTurn].CanvasGroup.DOFade(1, TWEEN_TIME);

            base.BeginStage(onComplete);
        }

        /// <summary>
        /// Hiding saves the state's turn into _currentTurn. Showing writes it back into the state
        /// and publishes it. In both cases hit points are refilled and the path restarts only after
        /// the group's fade finishes.
        /// </summary>
        public override void SetVisibleForReset(bool isVisible,
            Action onComplete)
        {
            _gameController.SetPauseState(true);
            _currentPlayerShoutCount = 0;

            _balls.DOFade(isVisible ? 1 : 0, TWEEN_TIME);
            if (isVisible)
            {
                _state.CurrentTurn = _currentTurn;
                OnStateUpdate?.Invoke(_state);
            }
            else
            {
                _currentTurn = _state.CurrentTurn;
            }

            _currentEnemyHealthPointsCount =
                _turns[_state.CurrentTurn].HealthPoints;
            UpdateProgressBar();

            _turns[_state.CurrentTurn].CanvasGroup.DOFade(isVisible ? 1 : 0,
                TWEEN_TIME).OnComplete(() =>
            {
                _gameController.RestartPath();
                onComplete?.Invoke();
            });
        }

        public override bool CheckWin()
        {
            // Example: with 3 turns the last index is 2, so the stage counts as won once
            // CurrentTurn reaches 3.
            return _state.CurrentTurn > _turns.Count - 1;
        }

        /// <summary>
        /// The coroutine yields once right away, and the rest runs on tweens. The ghosts play their
        /// end animation, and after the first shared end clip's duration the turn group fades out.
        /// Then the state is forced to the finished value and the stage reports completion.
        /// </summary>
        public override IEnumerator Skip(bool isChained)
        {
            _shootingController.StopShooting();
            _balls.DOFade(0, TWEEN_TIME);

            foreach (var turnSkeletonAnimation in _turns[_state.CurrentTurn].SkeletonAnimations)
            {
                turnSkeletonAnimation.SetEndAnimation();
            }

            DOVirtual.DelayedCall(_animations[0].GetEnd.Duration,
                () =>
                {
                    _turns[_state.CurrentTurn].CanvasGroup.DOFade(0, TWEEN_TIME)
                        .OnComplete(() =>
                        {
                            _shootingController.StopShooting();
                            _currentEnemyHealthPointsCount = 0;
                            // Setting CurrentTurn to Count makes CheckWin true and makes
                            // UpdateProgressBar turn every turn marker green.
                            _state.CurrentTurn = _turns.Count;
                            UpdateProgressBar();

                            OnStateUpdate?.Invoke(_state);
                            OnStageCompleted?.Invoke();
                        });
                });

            yield return null;
        }

        public override void UpdateState(State state)
        {
            _state = state;
        }

        /// <summary>
        /// Refills the ghost's hit points and pauses play. It then fades the balls and the turn
        /// group out and back in, restarting the path only once the group is fully hidden.
        /// </summary>
        private void ResetTurn()
        {
            _currentPlayerShoutCount = 0;
            _currentEnemyHealthPointsCount =
                _turns[_state.CurrentTurn].HealthPoints;
            UpdateProgressBar();

            _gameController.SetPauseState(true);

            _balls.DOFade(0, TWEEN_TIME).OnComplete(() =>
            {
                _balls.DOFade(1, TWEEN_TIME);
            });

            _turns[_state.CurrentTurn].CanvasGroup.DOFade(0, TWEEN_TIME)
                .OnComplete(() =>
                {
                    _turns[_state.CurrentTurn].CanvasGroup.DOFade(1,
                    TWEEN_TIME);
                    _gameController.RestartPath();
                });
        }

        private void ResetWithGhostsAttack()
        {
            // The attack coroutine and the reset tweens run side by side.
            StartCoroutine(PlayAttackAnimation());
            ResetTurn();
        }

        private void CheckBallHit(bool isCorrectHit)
        {
            // Every shot counts toward the limit, whether it hits correctly or not.
            _currentPlayerShoutCount++;

            if (isCorrectHit)
            {
                HitCurrentEnemy();
            }
            else
            {
                StartCoroutine(PlayAttackAnimation());
            }

            // If this hit won the stage, the completion sequence in HitCurrentEnemy takes over and
            // no reset may follow.
            if (CheckWin())
                return;

            // Example: with a maximum of 3, a third shot that leaves 2 hit points schedules a
            // reset. After a kill that starts a new turn, HitCurrentEnemy has already zeroed the
            // shot count and refilled hit points, so with a positive maximum this check does not
            // fire for that shot.
            if (_currentPlayerShoutCount == _maxPlayerShotCount &&
                _currentEnemyHealthPointsCount != 0)
            {
                // The reset waits one attack clip so the attack animation can finish first.
                DOVirtual.DelayedCall(_animations[0].GetAttack.Duration,
                    ResetTurn);
            }
        }

        /// <summary>
        /// Holds a lock keyed by this stage for the length of the first shared attack clip while
        /// the danger screen and the attack animations show. Random.Next(Count) picks a sound index
        /// from 0 to Count - 1. The timing is handled by DOVirtual rather than by the coroutine's
        /// single yield.
        /// </summary>
        private IEnumerator PlayAttackAnimation()
        {
            LockController.Instance.Lock(this);
            AudioSystem.Instance.PlayEffectSound(
                _attackSounds[new Random().Next(_attackSounds.Count)], false);

            _dangerScreen.gameObject.SetActive(true);
            foreach (var turnSkeletonAnimation in _turns[_state.CurrentTurn].SkeletonAnimations)
            {
                turnSkeletonAnimation.SetAttackAnimation();
            }

            DOVirtual.DelayedCall(_animations[0].GetAttack.Duration, () =>
            {
                _dangerScreen.SetActive(false);

                LockController.Instance.UnLock(this);
            });

            yield return true;
        }

        private void HitCurrentEnemy()
        {
            AudioSystem.Instance.PlayEffectSound(_hitSound, false);
            _currentEnemyHealthPointsCount--;
            UpdateProgressBar();

            if (_currentEnemyHealthPointsCount == 0)
            {
                // The lock is held until the next turn's group has faded in or the stage has
                // completed.
                LockController.Instance.Lock(this);
                AudioSystem.Instance.PlayEffectSound(_ghostDissapearSound,
                    false);

                // Uses CurrentTurn before the increments, so the ghost just defeated plays its
                // end animation.
                _turns[_state.CurrentTurn].SkeletonAnimations[0].SetEndAnimation();
                // Both turn counters advance together so that a later SetVisibleForReset restores
                // the new turn.
                _currentTurn++;
                _state.CurrentTurn++;
                UpdateProgressBar();

                _gameController.SetCurrentTurn(_state.CurrentTurn);
                OnStateUpdate?.Invoke(_state);
                _gameController.SetPauseState(true);


                // Past the last index there is no next ghost, so shooting stops and the stage ends
                // after the end clip.
                if (_state.CurrentTurn > _turns.Count - 1)
                {
                    _shootingController.StopShooting();

                    DOVirtual.DelayedCall(_animations[0].GetEnd.Duration,
                        () =>
                        {
                            OnStateUpdate?.Invoke(_state);

                            _balls.DOFade(0, TWEEN_TIME);
                            // CurrentTurn has already advanced, so CurrentTurn - 1 is the group of
                            // the ghost just defeated.
                            _turns[_state.CurrentTurn - 1].CanvasGroup.DOFade(0,
                                TWEEN_TIME).OnComplete(() =>
                                {
                                    OnStageCompleted?.Invoke();
                                    // Releases the lock keyed by the shooting controller as well
                                    // as the stage's own lock.
                                    LockController.Instance.UnLock(
                                        _shootingController);
                                    LockController.Instance.UnLock(this);
                                });
                        });
                }
                else
                {
                    // The shot count and the next ghost's hit points are set at once, so the bar
                    // shows the new ghost while the old one's end animation plays.
                    _currentPlayerShoutCount = 0;
                    _currentEnemyHealthPointsCount = _turns[_state.CurrentTurn]
                        .HealthPoints;
                    UpdateProgressBar();

                    DOVirtual.DelayedCall(_animations[0].GetEnd.Duration,
                        () =>
                        {
                            _balls.DOFade(0, TWEEN_TIME).OnComplete(() =>
                            {
                                _balls.DOFade(1, TWEEN_TIME);
                            });

                            _turns[_state.CurrentTurn - 1].CanvasGroup.DOFade(0,
                                TWEEN_TIME).OnComplete(() =>
                            {
                                // Only after the old group is invisible does the controller start
                                // the new turn, the groups swap their active state and the new
                                // group fades in.
                                _gameController.StartNewTurn();
                                _turns[_state.CurrentTurn - 1].CanvasGroup
                                    .gameObject.SetActive(false);
                                _turns[_state.CurrentTurn].CanvasGroup
                                    .gameObject.SetActive(true);
                                _turns[_state.CurrentTurn].CanvasGroup.DOFade(
                                    1,
                                    TWEEN_TIME).OnComplete(() =>
                                {
                                    LockController.Instance.UnLock(this);
                                });
                            });
                        });
                }
            }
        }

        /// <summary>
        /// Turns markers 0 to CurrentTurn - 1 green and never reverts them here. A fill is active
        /// when its index is at least Length minus the hit points. Example: with 5 fills and 2 hit
        /// points, indices 3 and 4 show. The marker array needs at least as many entries as there
        /// are turns.
        /// </summary>
        private void UpdateProgressBar()
        {
            for (int i = 0; i < _state.CurrentTurn; i++)
            {
                _progressBarTotalHps[i].sprite = _greenBall;
            }

            for (int i = 0; i < _progressBarHpFills.Length; i++)
            {
                _progressBarHpFills[i].SetActive(
                    i >= _progressBarHpFills.Length -
                    _currentEnemyHealthPointsCount);
            }
        }

        /// <summary>
        /// Persisted stage progress, which holds only the turn index.
        /// </summary>
        public class State : IMgStageState
        {
            public int CurrentTurn { get; set; }
        }
    }
}
