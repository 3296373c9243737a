/*
 * Runs a timing duel: one arrow at a time sweeps in an ActionGroup, and the player must press that
 * group's button while the arrow is near its centre. A correct press on an attack group raises
 * health by one; a correct press on a defend group only plays the parry. Any other press lowers
 * health by one. Each outcome plays a Spine animation under a LockController lock, and its
 * completion callback moves on to the next arrow. Play swaps between attack and defend groups,
 * reaching a win at _maxHealth or a loss at zero.
 */
using System;
using System.Collections;
using DG.Tweening;
using MG.Base;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using Utilities;
using Sequence = DG.Tweening.Sequence;
using Animation = Spine.Animation;

namespace MG.FightWithRaccoon
{
    /// <summary>
    /// Inspector names of the Spine animations, resolved once in Init.
    /// </summary>
    [Serializable]
    public struct AnimationNames
    {
        [SerializeField] private string _static;
        [SerializeField] private string _donalAttack;
        [SerializeField] private string _racoonAttackHit;
        [SerializeField] private string _racoonAttackMiss;

        public string Static => _static;
        public string PlayerAttack => _donalAttack;
        public string EnemyAttackHit => _racoonAttackHit;
        public string EnemyAttackMiss => _racoonAttackMiss;
    }

    /// <summary>
    /// Pairs a button with the arrow that times it; IsAttack chooses whether a correct press
    /// attacks or defends.
    /// </summary>
    [Serializable]
    public class ActionGroup
    {
        [SerializeField] private bool _isAttack;
        [SerializeField] private Button _button;
        [SerializeField] private MgFightWithRaccoonArrow _arrow;
        
        public bool IsAttack => _isAttack;
        public Button Button => _button;
        public MgFightWithRaccoonArrow Arrow => _arrow;
    }
    
    public class MgFightWithRaccoonStage : AMgStageController<MgFightWithRaccoonStage.State>
    {
        [SerializeField] private ActionGroup[] _actionGroups;
        [SerializeField] private Image _healthBar;
        [SerializeField] private SkeletonAnimation _main;
        [SerializeField] private AnimationNames _animationNames;
        [SerializeField] private float _maxHealth = 10f;
        [SerializeField] private float _arrowMovementTime = 2.5f;
        [SerializeField] private float _maxCorrectZoneDistance = 20f;
        
        [SerializeField] private AudioClip _buttonClick;
        [SerializeField] private AudioClip _defend;
        [SerializeField] private AudioClip _attack;
        [SerializeField] private AudioClip _takeDamage;

        /// <summary>
        /// Fade time for the health bar in SetVisibleForReset.
        /// </summary>
        private const float TWEEN_TIME = 0.8f;
        
        /// <summary>
        /// Group whose arrow is moving; only its button counts as a correct press.
        /// </summary>
        private ActionGroup _currentGroup;
        
        private Animation _static;
        private Animation _playerAttack;
        private Animation _enemyAttackHit;
        private Animation _enemyAttackMiss;
        
        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed;
        
        public override void Init()
        {
            foreach (var actionGroup in _actionGroups)
            {
                // Each foreach iteration gets its own actionGroup variable, so every listener
                // reports the button that was pressed.
                actionGroup.Button.onClick.AddListener(() => CheckButtonClick(actionGroup));
            }
            _static = _main.FindAnimation(_animationNames.Static);
            _playerAttack = _main.FindAnimation(_animationNames.PlayerAttack);
            _enemyAttackHit = _main.FindAnimation(_animationNames.EnemyAttackHit);
            _enemyAttackMiss = _main.FindAnimation(_animationNames.EnemyAttackMiss);
        }

        /// <summary>
        /// Starts halfway: a max of 10 gives 5 health, with the first group active.
        /// </summary>
        public override IMgStageState GetDefaultState() =>
            new State
            {
                Health = _maxHealth / 2,
                CurrentActionGroup = 0
            };

        public override void BeginStage(Action onComplete)
        {
            // A restored state that is already won starts no arrow.
            if (!CheckWin())
            {
                _currentGroup.Arrow.StartMovement(_arrowMovementTime);
            }
            base.BeginStage(onComplete);
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            if (!isVisible)
            {
                // Zero duration snaps the arrow back at once, so it is at rest while hidden.
                _currentGroup.Arrow.StopMovement(0f);
            }
            else
            {
                _currentGroup.Arrow.StartMovement(_arrowMovementTime);
            }

            _healthBar.DOFade(isVisible ? 1f : 0f, TWEEN_TIME)
                        .OnComplete(onComplete.Invoke);
        }

        public override void EndStage(Action onComplete)
        {
            foreach (var actionGroup in _actionGroups)
            {
                actionGroup.Button.interactable = false;
            }
            base.EndStage(onComplete);
        }

        public override bool CheckWin()
        {
            // Health starts at half the max, so it takes max/2 successful attacks without damage
            // to get here: 5 attacks when the max is 10.
            return _state.Health >= _maxHealth;
        }
        
       public override IEnumerator Skip(bool isChained)
        {
            // The arrow stops first, because _currentGroup is reassigned in UpdateState below.
            _currentGroup.Arrow.StopMovement(0f);

            _state.Health = _maxHealth;
            OnStateUpdate.Invoke(_state);

            UpdateState(_state);
            OnStageCompleted?.Invoke();

            yield return null;
        }

        public override void UpdateState(State state)
        {
            _state = state;
            // CurrentActionGroup must be a valid index into _actionGroups, or this lookup throws.
            _currentGroup = _actionGroups[_state.CurrentActionGroup];
            UpdateHealthBar();
        }
        
        private void CheckButtonClick(ActionGroup actionGroup)
        {
            StaticInstance<AudioSystem>.Instance.PlayVoice(_buttonClick, true);
            // The moving arrow halts on any press; its position is read after StopMovement, but
            // the return tween has not yet moved it.
            _currentGroup.Arrow.StopMovement(0.4f);
            // A press on another group's button counts as damage, wherever that group's arrow
            // stands.
            if (actionGroup != _currentGroup || !actionGroup.Arrow.IsInZone(_maxCorrectZoneDistance))
            {
                ReceiveDamage();
            }
            else
            {
                if (actionGroup.IsAttack)
                {
                    Attack();
                }
                else
                {
                    Defend();
                }
            }
        }

        private void Attack()
        {
            StaticInstance<AudioSystem>.Instance.PlayVoice(_attack, true);
            // OnStateUpdate fires before the animation, but the bar only moves once the animation
            // ends.
            _state.Health += 1;
            OnStateUpdate.Invoke(_state);
            PlayAnimation(_playerAttack, () =>
            {
                UpdateHealthBar();
                if (CheckWin())
                {
                    OnStageCompleted?.Invoke();
                }
                else
                {
                    StartNextArrowMovement();
                }
            });
        }

        private void Defend()
        {
            StaticInstance<AudioSystem>.Instance.PlayVoice(_defend, true);
            PlayAnimation(_enemyAttackMiss, StartNextArrowMovement);
        }

        private void ReceiveDamage()
        {
            StaticInstance<AudioSystem>.Instance.PlayVoice(_takeDamage, true);
            _state.Health -= 1;
            OnStateUpdate.Invoke(_state);
            PlayAnimation(_enemyAttackHit, () =>
            {
                UpdateHealthBar();
                // Health reaching zero or below fails the stage; from 1, one more miss ends it.
                if (_state.Health <= 0)
                {
                    OnStageFailed.Invoke();
                }
                else
                {
                    
                    StartNextArrowMovement();
                }
            });
        }

        private void StartNextArrowMovement()
        {
            // Takes the first group of the opposite kind, so play alternates between attack and
            // defend. With [attack, defend], 0 becomes 1, then 1 becomes 0. The array must hold at
            // least one group of each kind.
            _state.CurrentActionGroup = Array.FindIndex(_actionGroups, x => x.IsAttack != _currentGroup.IsAttack);
            OnStateUpdate.Invoke(_state);
            
            _currentGroup = _actionGroups[_state.CurrentActionGroup];
            _currentGroup.Arrow.StartMovement(_arrowMovementTime);
        }

        private void UpdateHealthBar()
        {
            // Fill is the fraction of max health: 6 of 10 gives 0.6, reached over 0.25 s.
            _healthBar.DOFillAmount(_state.Health / _maxHealth, 0.25f);
        }

        private void PlayAnimation(Animation spineAnimation, Action onComplete = null)
        {
            // Locked with this stage as key until the track completes, then unlocked in the
            // Complete handler.
            LockController.Instance.Lock(this);
            var trackEntry = _main.AnimationState.SetAnimation(0, spineAnimation, loop: false);
            trackEntry.Complete += (a) =>
            {
                // Once the clip ends, the idle animation loops again on track 0.
                _main.AnimationState.SetAnimation(0, _static, loop: true);
                LockController.Instance.UnLock(this);
                onComplete?.Invoke();
            };
            // Zero mix makes the switch instant, with no crossfade from the previous clip.
            trackEntry.MixDuration = 0;
        }

        /// <summary>
        /// CurrentActionGroup is an index into _actionGroups.
        /// </summary>
        public class State : IMgStageState
        {
            public float Health;
            public int CurrentActionGroup;
        }
    }
}
