/*
 * Fight minigame made of several circle stages in sequence. The player's HP bar and the enemy's
 * bar are both image fill amounts. Good circles add progress to the current circle stage. A bad
 * circle that reaches the center stops spawning, plays one random bad-click event and costs one
 * HP; spawning then resumes unless HP is gone, which fails the stage. When a circle stage
 * completes, its win event plays, the enemy bar drops one step and the view cross-fades to the
 * next circle stage, until the last one wins. State changes are published through OnStateUpdate,
 * and input is locked during HP and cross-fade animations.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MG.Base;
using UnityEngine;
using UnityEngine.UI;


namespace MG.Ardentfight
{
    public class MgArdentfightStage : AMgStageController<MgArdentfightStage.State>
    {
        [SerializeField] private float _ourMaxHp;
        [SerializeField] private Image _ourScale;
        [SerializeField] private Image _enemyScale;
        [SerializeField] private float _fadeTime = .4f;
        [SerializeField] private MgArdentfightCircleStage[] _circleStages;
        [SerializeField] private CanvasGroup _canvasGroup;

        [Header("Steps is not load!")]
        [Header("list of steps for every stage win (in order)")]
        [SerializeField] BattleEvent[] _onCircleStageWin;
        
        [Header("one if this lists of steps randomly will play")]
        [SerializeField] BattleEvent[] _onBadCircleClick;

        /// <summary>
        /// CurrentCircleStage indexes _circleStages. CurrentStageState is the lit-scale count
        /// passed to that circle stage's SetState.
        /// </summary>
        public class State : IMgStageState
        {
            public float OurHP;
            public int CurrentCircleStage;
            public int CurrentStageState;
        }

        [Serializable]
        public class BattleEvent
        {
            public List<ActionStep> actionSteps;
        }

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageFailed = (() => { });
        public override event Action OnStageCompleted;


        /// <summary>
        /// After a failure the reset state keeps the current circle stage but restores full HP and
        /// clears scale progress, so the player retries only the circle stage they lost.
        /// </summary>
        public override IMgStageState GetDefaultState()
        {
            var state = new State();
            state.OurHP = _ourMaxHp;
            state.CurrentCircleStage = 0;
            state.CurrentStageState = 0;
            if (_state != null)
            {
                state.CurrentCircleStage = _state.CurrentCircleStage;
            }

            return state;
        }

        public override void UpdateState(State state)
        {
            _state = state;

            _ourScale.fillAmount = _state.OurHP / _ourMaxHp;
            // The enemy bar shows the circle stages still left. For example, with 4 stages and
            // CurrentCircleStage 1 it fills (4 - 1) / 4 = 0.75.
            _enemyScale.fillAmount = (float) (_circleStages.Length - _state.CurrentCircleStage) /
                                     _circleStages.Length;

            // Only the current circle stage is active and opaque; every other stage is hidden and
            // zero-alpha, ready for SetNextCircleStage's fade-in.
            for (int i = 0; i < _circleStages.Length; i++)
            {
                var stage = _circleStages[i];
                var isCurrent = i == _state.CurrentCircleStage;
                var alpha = isCurrent ? 1f : 0f;
                stage.GetComponent<CanvasGroup>().alpha = alpha;
                stage.gameObject.SetActive(isCurrent);
            }

            // The scales are restored instantly (duration 0) before spawning restarts, so the
            // circle stage's own counter matches the saved progress.
            _circleStages[_state.CurrentCircleStage].SetState(_state.CurrentStageState, 0);
            _circleStages[_state.CurrentCircleStage].StartCircles();
        }

        public override void Init()
        {
            // Every circle stage reports to the same handlers, which act on whichever stage
            // _state.CurrentCircleStage points to.
            for (int i = 0; i < _circleStages.Length; i++)
            {
                _circleStages[i].OnCirclePassed += OnCircleStageCirclePassed;
                _circleStages[i].OnCircleStageCompleted += OnCircleStageComplete;
            }
        }

        public override bool CheckWin()
        {
            return _state.CurrentCircleStage >= _circleStages.Length;
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete = null)
        {
            if (!isVisible)
            {
                // Spawning and live circles are cleared before the fade-out, so no circle can pass
                // during a reset.
                _circleStages[_state.CurrentCircleStage].StopCircles();
            }
            
            _canvasGroup.DOFade(isVisible == true ? 1 : 0, .5f).OnComplete(() =>
            {
                onComplete?.Invoke();
            });
        }

        /// <summary>
        /// Waits one frame, stops the current circles, empties the enemy bar and then fades out the
        /// whole view. Only after that does it move the index past the last stage, so CheckWin
        /// holds when Win is raised.
        /// </summary>
        public override IEnumerator Skip(bool isChained)
        {
            yield return null;

            _circleStages[_state.CurrentCircleStage].StopCircles();

            var sequence = DOTween.Sequence();
            sequence.Append(_enemyScale.DOFillAmount(0, _fadeTime));
            sequence.Append(_canvasGroup.DOFade(0, _fadeTime));

            sequence.OnComplete(() =>
            {
                _state.CurrentCircleStage = _circleStages.Length;
                Win();
            });
        }

        private void Win() => OnStageCompleted?.Invoke();

        private void OnCircleStageCirclePassed(bool isGood)
        {
            if (isGood)
            {
                _state.CurrentStageState++;
                OnStateUpdate?.Invoke(_state);
            }
            else
            {
                var circleStage = _circleStages[_state.CurrentCircleStage];
                // Spawning halts before the penalty so no further passes arrive while the
                // bad-click event and the HP animation play.
                circleStage.StopCircles();

                if (_onBadCircleClick != null && _onBadCircleClick.Length > 0)
                {
                    // The int Range excludes its upper bound, so the length is passed as that bound.
                    var randomBattleEvent = UnityEngine.Random.Range(0, _onBadCircleClick.Length);

                    Executor.Execute(_onBadCircleClick[randomBattleEvent].actionSteps, gameObject,
                        () => { EnemyHitsUs(circleStage); });
                }
                else
                {
                    EnemyHitsUs(circleStage);
                }
            }
        }
        
        /// <summary>
        /// Input stays locked until the HP bar finishes moving. For example, with _ourMaxHp 3, a
        /// hit at full HP sets OurHP to 2 and animates the bar to 0.667. At 0 or below the stage
        /// fails; otherwise the same circle stage restarts spawning with its progress kept.
        /// </summary>
        private void EnemyHitsUs(MgArdentfightCircleStage circle)
        {
            LockController.Instance.Lock(this);
            _state.OurHP--;

            _ourScale.DOFillAmount(_state.OurHP / _ourMaxHp, _fadeTime).OnComplete(() =>
            {
                LockController.Instance.UnLock(this);


                if (_state.OurHP <= 0)
                {
                    OnStageFailed?.Invoke();
                    return;
                }

                circle.StartCircles();
            });

        }
        
        /// <summary>
        /// The enemy bar drops one step ahead of the index change. For example, with 4 stages,
        /// finishing stage 1 animates it to (4 - 1 - 1) / 4 = 0.5. _onCircleStageWin needs one
        /// entry per circle stage, indexed the same way.
        /// </summary>
        private void OnCircleStageComplete()
        {
            var currentStage = _state.CurrentCircleStage;
            _enemyScale.DOFillAmount((float) (_circleStages.Length - currentStage - 1) / _circleStages.Length,
                _fadeTime);
            Executor.Execute(_onCircleStageWin[currentStage].actionSteps, gameObject,
                () => { SetNextCircleStage(); });
        }
        
        private void SetNextCircleStage()
        {
            // This is captured before the increment so the outgoing stage can be faded out
            // afterwards.
            var previousStage = _circleStages[_state.CurrentCircleStage];
            _state.CurrentCircleStage++;
            _state.CurrentStageState = 0;

            if (CheckWin())
            {
                Win();
                return;
            }


            var currentStage = _circleStages[_state.CurrentCircleStage];

            // The new index and cleared progress are published before the cross-fade, so a save
            // taken mid-fade already points at the next stage.
            OnStateUpdate?.Invoke(_state);

            LockController.Instance.Lock(this);

            // Cross-fade: the old stage fades out and is deactivated, then the new stage is
            // activated from alpha 0 and fades in. Input is unlocked and spawning starts only when
            // the fade-in ends.
            previousStage.GetComponent<CanvasGroup>().DOFade(0, _fadeTime).OnComplete(() =>
            {
                previousStage.gameObject.SetActive(false);
                currentStage.GetComponent<CanvasGroup>().alpha = 0;
                currentStage.gameObject.SetActive(true);

                currentStage.GetComponent<CanvasGroup>().DOFade(1, _fadeTime).OnComplete(() =>
                {
                    LockController.Instance.UnLock(this);
                    currentStage.StartCircles();
                });
            });
        }
    }
}
