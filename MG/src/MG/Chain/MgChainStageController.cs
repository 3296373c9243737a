/*
 * Wraps a dice-merging board as a stage whose goals are merge counts per dice level. The state
 * keeps, per goal, how many tiles have been merged at that level. UpdateState rebuilds every goal
 * view from it, and game events add to it as the player finishes selections. BeginStage plays the
 * opening dialogue only when no goal has a merge yet, then starts play. EndStage stops the board
 * and plays the closing dialogue unless the state marks it done.
 */
using System;
using System.Collections;
using DG.Tweening;
using Raldator.MergeDice;
using Raldator.MergeDice.Events;
using MG.Base;
using MG.Base.Tasks;
using UnityEngine;
using UnityEngine.Events;
using Math = System.Math;

namespace MG.Chain
{
    internal sealed class MgChainStageController : AMgStageController<MgChainStageController.State>
    {
        public class State : IMgStageState
        {
            /// <summary>
            /// Parallel to _diceGoals: entry i counts merged tiles credited to goal i, and may
            /// exceed that goal's Count.
            /// </summary>
            public int[] MergedCount;
            public bool IsEndDialogueCompleted;
        }

        [SerializeReference] private AMgStageTask[] _startDialogueSequence;
        [SerializeReference] private AMgStageTask[] _endDialogueSequence;

        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private GameManager _gameManager;

        #region Dice Goals

        [Serializable]
        private class DiceGoal
        {
            public int Level;
            public int Count;
            public MgChainGoalView View;
        }

        [SerializeField] private DiceGoal[] _diceGoals;
        [SerializeField] private GameTile _gameTilePrefab;

        #endregion

        /// <summary>
        /// Set in UpdateState when any goal has a merge; read by BeginStage.
        /// </summary>
        private bool _hasAnyMerge;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed = () => { };

        public override void Init()
        {
            _gameManager.Initialize();
        }

        public override IMgStageState GetDefaultState()
        {
            return new State
            {
                MergedCount = new int[_diceGoals.Length],
            };
        }

        public override void UpdateState(State state)
        {
            _state = state;

            // Сбрасываем общий флаг
            _hasAnyMerge = false;

            // Walks the state's array and indexes _diceGoals by the same index, so both need the
            // same length.
            for (int i = 0; i < _state.MergedCount.Length; i++)
            {
                DiceGoal goal = _diceGoals[i];

                int mergesByState = _state.MergedCount[i];

                if (mergesByState > 0)
                {
                    _hasAnyMerge = true;
                }

                DiceLevel level = _gameTilePrefab.GetComponent<DiceLevelBehaviour>().GetLevelData(goal.Level);

                // Remaining merges, floored at zero: a goal of 5 with 7 merges shows 0, not -2.
                int count = Math.Max(goal.Count - mergesByState, 0);
                goal.View.Init(count, level.Color);
            }

            _gameManager.SetGameTilePrefab(_gameTilePrefab);
        }

        private void StartGameplay()
        {
            _gameManager.StartGame();
            // Subscribed only after the game starts; EndStage removes this handler again.
            _gameManager.SubscribeToEvent<GameEventType>(OnGameEvent);
        }

        public override void BeginStage(Action onComplete)
        {
            // Если ещё ничего не смерджено - сначала проигрываем диалог
            if (!_hasAnyMerge)
            {
                new MgStageTasksSequence(_startDialogueSequence, () =>
                {
                    // После диалога запускаем игру
                    base.BeginStage(() =>
                    {
                        StartGameplay();
                        onComplete.Invoke();
                    });
                });
            }
            else
            {
                // Без диалога сразу запускаем игру
                base.BeginStage(() =>
                {
                    StartGameplay();
                    onComplete.Invoke();
                });
            }
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            if (isVisible)
            {
                _gameManager.StartGame();
            }

            // On showing, the game restarts before the fade-in; on hiding, it ends only after the
            // fade-out has finished.
            _canvasGroup.DOFade(isVisible ? 1 : 0, 0.25f).OnComplete(() =>
            {
                if (isVisible == false)
                {
                    _gameManager.EndGame();
                }

                onComplete?.Invoke();
            });
        }

        public override void EndStage(Action onComplete)
        {
            _gameManager.EndGame();
            _gameManager.UnsubscribeFromEvent<GameEventType>(OnGameEvent);

            base.EndStage(() =>
            {
                if (!_state.IsEndDialogueCompleted)
                {
                    new MgStageTasksSequence(_endDialogueSequence, onComplete);
                }
                else
                {
                    onComplete?.Invoke();
                }
            });
        }

        public override bool CheckWin()
        {
            bool isWin = true;
            for (int j = 0; j < _state.MergedCount.Length; j++)
            {
                // Every goal must be met; with no goals the loop never runs and the result is
                // true.
                isWin &= (_state.MergedCount[j] >= _diceGoals[j].Count);
            }

            return isWin;
        }

        public override IEnumerator Skip(bool isChained)
        {
            for (int i = 0; i < _state.MergedCount.Length; i++)
            {
                DiceGoal goal = _diceGoals[i];
                // Each goal is set to exactly its target and its view to 0, which makes CheckWin
                // true after the one-frame wait.
                _state.MergedCount[i] = goal.Count;
                goal.View.UpdateValue(0);
            }

            OnStateUpdate?.Invoke(_state);
            yield return null;
            
            if (CheckWin())
            {
                OnStageCompleted?.Invoke();
            }
        }

        private void OnGameEvent(object evtType, object data)
        {
            switch ((GameEventType) evtType)
            {
                case GameEventType.SelectionEnd:
                    Selection selection = (Selection) data;
                    DiceGameTile lastTile = selection.GetLast() as DiceGameTile;

                    // The merge is credited by the level of the last tile in the selection to the
                    // first goal with that level; levels with no goal are ignored.
                    int index = Array.FindIndex(_diceGoals, goal => goal.Level == lastTile.CurrentLevel);
                    if (index != -1)
                    {
                        // Adds the selection size: with a goal of level 3 and Count 10, a
                        // selection of 4 ending on a level-3 tile brings the merged count to 4 and
                        // the view to 6.
                        _state.MergedCount[index] += selection.Count;
                        OnStateUpdate?.Invoke(_state);

                        DiceGoal goal = _diceGoals[index];
                        int count = Math.Max(goal.Count - _state.MergedCount[index], 0);
                        goal.View.UpdateValue(count);

                        if (CheckWin())
                        {
                            OnStageCompleted?.Invoke();
                        }
                    }

                    break;
            }
        }
    }
}
