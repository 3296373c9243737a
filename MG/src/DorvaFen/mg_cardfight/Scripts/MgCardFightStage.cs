/*
 * Stage controller for the card fight. GetDefaultState builds a new round: a random base value of
 * 6..13 for each zone, and a 36-card deck of four runs from 14 down to 6. The deck is shuffled and
 * five cards go to each hand, with the enemy cards marked as Enemy. UpdateState plays the
 * distribution animation once and then sets up the battle manager; if the cards were already
 * dealt, it jumps to the static pose. Events from the battle manager save the zones, the scores
 * and the shrinking hands, and each save raises OnStateUpdate. A finished round either completes
 * the stage or starts a new one.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using MG.Base;
using Spine;
using Spine.Unity;
using UnityEngine;
using Utilities;

namespace DorvaFen.mg_cardfight.Scripts
{
    public class MgCardFightStage : AMgStageController<MgCardFightStage.State>
    {
        [SerializeField] private int _maxScore = 20;
        [SerializeField] private MgCardFightBattleManager _battleManager;
        [SerializeField] private CanvasGroup _gameGroup;
        [SerializeField] private CanvasGroup _scoreTable;
        [SerializeField] private SkeletonAnimation _main;

        /// <summary>
        /// Looked up once in Init; both animations are played on track 0.
        /// </summary>
        private Spine.Animation _staticWithCards;
        private Spine.Animation _cardDistribution;
        private const float TWEEN_TIME = 0.5f;
        /// <summary>
        /// Local copy of the distribution flag; SetVisibleForReset copies it into the state.
        /// </summary>
        private bool isCardDistributed;
        /// <summary>
        /// While true, UpdateState only stores the incoming state; it is cleared when the reset
        /// fade-in finishes.
        /// </summary>
        private bool _reset;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed;

        public override void Init()
        {
            _staticWithCards = _main.FindAnimation("static_with_cards");
            _cardDistribution = _main.FindAnimation("card_distribution");
        }

        public override IMgStageState GetDefaultState()
        {
            State state = new State
            {
                PlayerScore = 0,
                EnemyScore = 0,
                BaseZoneInfos = new List<BaseZoneInfo>(),
            };

            foreach (var baseZone in _battleManager.GetBaseZones)
            {
                // Random.Next has an exclusive upper bound, so each base value is between 6 and
                // 13.
                baseZone.BaseZoneInfo.BaseValue = new System.Random().Next(6, 14);
                baseZone.BaseZoneInfo.PlayerPoint = 0;
                baseZone.BaseZoneInfo.EnemyPoint = 0;
                baseZone.BaseZoneInfo.PlayedCardSettings = new List<CardSettings>();
                state.BaseZoneInfos.Add(baseZone.BaseZoneInfo);
            }

            state.DeckCardSettings = new List<CardSettings>();

            int step = 14;
            // Values run 14, 13 … 6 for i 0..8. At i 8, (i+1) % 9 is 0, so the step resets to 14,
            // giving four identical runs of nine cards.
            for (int i = 0; i < 36; i++)
            {
                state.DeckCardSettings.Add(new CardSettings() { SpriteIndex = i, Value = step });

                if ((i + 1) % 9 == 0)
                {
                    step = 14;
                }
                else
                {
                    step--;
                }
            }

            state.DeckCardSettings.Shuffle();
            state.PlayerHandCardSettings = new List<CardSettings>();
            // The shuffled deck loses ten cards in total, leaving 26 to draw from.
            MoveElements(state.DeckCardSettings, state.PlayerHandCardSettings, 5);

            state.EnemyHandCardSettings = new List<CardSettings>();
            MoveElements(state.DeckCardSettings, state.EnemyHandCardSettings, 5);
            foreach (var cardSetting in state.EnemyHandCardSettings)
            {
                cardSetting.CardType = CardType.Enemy;
            }

            return state;
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            _reset = true;
            // Copies whether dealing has finished into the current state before the fade starts.
            _state.IsCardDistributed = isCardDistributed;
            _gameGroup.DOFade(isVisible ? 1f : 0f, TWEEN_TIME).OnComplete(() =>
            {
                // onComplete runs before InitRestartGame, so the round is rebuilt from whatever
                // _state holds at that point.
                onComplete?.Invoke();
                if (!isVisible)
                {
                    InitRestartGame();
                }
                else
                {
                    _reset = false;
                }
            });

            _scoreTable.DOFade(isVisible ? 1f : 0f, TWEEN_TIME);
        }

        /// <summary>
        /// Deactivates the game group and releases the battle manager's lock after the fade. The
        /// base EndStage is called right away, not after the fade.
        /// </summary>
        public override void EndStage(Action onComplete)
        {
            _gameGroup.DOFade(0f, TWEEN_TIME).OnComplete(() =>
            {
                _gameGroup.gameObject.SetActive(false);
                LockController.Instance.UnLock(_battleManager);
            });
            base.EndStage(onComplete);
        }

        public override bool CheckWin() => _state.PlayerScore >= _maxScore;

        /// <summary>
        /// Waits until dealing has finished, since the battle manager is only set up after that.
        /// The enemy score is read before SkipWin and the player score after it.
        /// </summary>
        public override System.Collections.IEnumerator Skip(bool isChained)
        {
            while (!_state.IsCardDistributed)
            {
                yield return null;
            }
            _state.EnemyScore =  _battleManager._enemyScore;
            _battleManager.SkipWin();
            _state.PlayerScore = _battleManager._playerScore;
            OnStateUpdate?.Invoke(_state);
            OnStageCompleted?.Invoke();
        }

        public override void UpdateState(State state)
        {
            _state = state;

            // Nothing is set up once the stage is already won or while a reset is in progress.
            if (CheckWin() || _reset)
            {
                return;
            }

            if (!_state.IsCardDistributed)
            {
                PlayCardDistributionAnimation();

                // SetUpGame is timed by the animation's duration, separately from the Complete
                // handler that marks the cards as dealt.
                DOVirtual.DelayedCall(_cardDistribution.Duration, SetUpGame);
            }
            else
            {
                _main.AnimationState.SetAnimation(0, _staticWithCards, true);
                SetUpGame();
            }
        }

        private void SetUpGame()
        {
            _scoreTable.gameObject.SetActive(true);
            _gameGroup.gameObject.SetActive(true);
            
            _battleManager.OnCheckWin += CheckScore;
            // Init receives the state's own lists, and the removal handlers below trim those same
            // lists.
            _battleManager.Init(_state.DeckCardSettings, _state.PlayerHandCardSettings, _state.EnemyHandCardSettings,
                _state.BaseZoneInfos, _state.PlayerScore, _state.EnemyScore, _maxScore);
            _battleManager.OnMoveEnd += SaveOnMoveEnd;
            _battleManager.OnEnemyCardSettingRemoved += SaveEnemyCardSettings;
            _battleManager.OnPlayerCardSettingRemoved += SavePlayerCardSettings;
            _battleManager.OnDeckEmpty += RestartGame;
        }

        private void PlayCardDistributionAnimation()
        {
            // Dealing is played once without looping; its Complete handler switches to the looping
            // static pose and saves the dealt flag.
            var trackEntry = _main.AnimationState.SetAnimation(0, _cardDistribution, false);

            trackEntry.Complete += delegate(TrackEntry entry)
            {
                _main.AnimationState.SetAnimation(0, _staticWithCards, true);
                _state.IsCardDistributed = true;
                isCardDistributed = true;
                OnStateUpdate?.Invoke(_state);
            };
            // No mixing, so the dealing animation starts without blending from the previous one.
            trackEntry.MixDuration = 0f;
        }

        /// <summary>
        /// Moves numElements randomly chosen items from the source to the target list. The source
        /// must hold at least that many items.
        /// </summary>
        private static void MoveElements<T>(List<T> sourceList, List<T> targetList, int numElements)
        {
            System.Random random = new System.Random();

            for (int i = 0; i < numElements; i++)
            {
                int randomIndex = random.Next(0, sourceList.Count);

                targetList.Add(sourceList[randomIndex]);
                sourceList.RemoveAt(randomIndex);
            }
        }

        /// <summary>
        /// Rebuilds the zone list from the live zone info objects after each move, then stores both
        /// scores.
        /// </summary>
        private void SaveOnMoveEnd(int playerScore, int enemyScore)
        {
            _state.BaseZoneInfos.Clear();
            foreach (var baseZone in _battleManager.GetBaseZones)
            {
                _state.BaseZoneInfos.Add(baseZone.BaseZoneInfo);
            }

            _state.PlayerScore = playerScore;
            _state.EnemyScore = enemyScore;

            OnStateUpdate?.Invoke(_state);
        }

        /// <summary>
        /// Called when the battle manager checks for a win: reaching _maxScore completes the stage,
        /// and any other result starts a new round.
        /// </summary>
        private void CheckScore()
        {
            if (CheckWin())
            {
                OnStageCompleted?.Invoke();
            }
            else
            {
                RestartGame();
            }
        }

        /// <summary>
        /// Locks input, fades both groups out and in, and replaces the state with a new default.
        /// That default also sets both scores to 0. At the end it releases this stage's lock and
        /// the one keyed by the battle manager.
        /// </summary>
        private void RestartGame()
        {
            LockController.Instance.Lock(this);
            
            _scoreTable.DOFade(0f, TWEEN_TIME).OnComplete(() =>
            {
                _scoreTable.DOFade(1f, TWEEN_TIME);
            });

            _gameGroup.DOFade(0f, TWEEN_TIME).OnComplete(() =>
            {
                _state = (State)GetDefaultState();
                InitRestartGame();

                _gameGroup.DOFade(1f, TWEEN_TIME).OnComplete(() =>
                {
                    LockController.Instance.UnLock(_battleManager);
                    LockController.Instance.UnLock(this);
                });
            });
        }

        private void InitRestartGame()
        {
            // Clears the old cards and subscriptions before Init builds the round again from the
            // current state.
            _battleManager.DisposeCardsAndSubscriptions();
            _battleManager.Init(_state.DeckCardSettings, _state.PlayerHandCardSettings, _state.EnemyHandCardSettings,
                _state.BaseZoneInfos, _state.PlayerScore, _state.EnemyScore, _maxScore);
        }

        private void SavePlayerCardSettings(CardSettings cardSettings)
        {
            // The same settings object the hand was given in Init, so this removes that card's
            // entry.
            _state.PlayerHandCardSettings.Remove(cardSettings);
            OnStateUpdate?.Invoke(_state);
        }

        private void SaveEnemyCardSettings(CardSettings cardSettings)
        {
            _state.EnemyHandCardSettings.Remove(cardSettings);
            OnStateUpdate?.Invoke(_state);
        }

        /// <summary>
        /// The saved progress of a card fight round: scores, deck, both hands, the zone infos, and
        /// whether dealing has finished.
        /// </summary>
        public class State : IMgStageState
        {
            public bool IsCardDistributed;
            public int PlayerScore;
            public int EnemyScore;
            public List<CardSettings> DeckCardSettings;
            public List<CardSettings> PlayerHandCardSettings;
            public List<CardSettings> EnemyHandCardSettings;
            public List<BaseZoneInfo> BaseZoneInfos;
        }
    }
}
