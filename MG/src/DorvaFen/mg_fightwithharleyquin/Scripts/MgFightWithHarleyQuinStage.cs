/*
 * Runs a click quiz in which each round shows a task sprite and the player must click the item
 * showing the same sprite. The state keeps the round index and both health values. A correct click
 * costs the enemy one point and a wrong one costs the player one, and both bars show health
 * divided by the number of rounds. Every click advances the round index, input is locked while the
 * round's step list plays, and the next round is set up only when that list finishes.
 */
using System;
using System.Collections;
using DG.Tweening;
using MG.Base;
using UnityEngine;
using UnityEngine.UI;

namespace DorvaFen.mg_fightwithharleyquin.Scripts
{
    public class MgFightWithHarleyQuinStage : MG.Base.AMgStageController<MgFightWithHarleyQuinStage.State>
    {
        public class State : IMgStageState
        {
            public int CurrentSequenceElementIndex { get; set; }
            public int CurrentPlayerHealth { get; set; }
            public int CurrentEnemyHealth { get; set; }
        }

        [SerializeField]
        private Image _playerProgressBar;
        [SerializeField]
        private Image _enemyProgressBar;
        [SerializeField]
        private ClickGroup[] _clickSequence;
        [SerializeField]
        private MgFightWithHarleyQuinClickItem[] _clickItems;
        [SerializeField]
        private Image _task;
        [SerializeField]
        private CanvasGroup _gameGroup;

        private const float TWEEN_TIME = 0.8f;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed;
        
        public override void Init()
        {
            for (var i = 0; i < _clickItems.Length; i++)
            {
                // This copies i for the closure. A for loop shares one variable across iterations,
                // so capturing i directly would give every handler the final value.
                var index = i;
                _clickItems[i].OnMouseClick += (handler) =>
                {
                    CheckClick(index);
                };
            }
        }

        public override IMgStageState GetDefaultState()
        {
            var state = new State();
            // Both sides start with one point per round. For example, five groups mean five
            // correct clicks win and five wrong clicks lose.
            state.CurrentPlayerHealth = state.CurrentEnemyHealth = _clickSequence.Length;
            return state;
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            _gameGroup.DOFade(isVisible ? 1 : 0, TWEEN_TIME).OnComplete(() =>
            {
                onComplete?.Invoke();
            });
        }

        public override void EndStage(Action onComplete)
        {
            // Turning off raycast targets stops the items from receiving clicks once the stage is
            // ending.
            foreach (var clickItem in _clickItems)
                clickItem.GetImage.raycastTarget = false;
            base.EndStage(onComplete);
        }

        public override bool CheckWin()
        {
            return _state.CurrentEnemyHealth == 0;
        }

        public override IEnumerator Skip(bool isChained)
        {
            // Skipping empties only the enemy bar, then reports the state and completion before
            // the single yield.
            _state.CurrentEnemyHealth = 0;
            UpdateHealthBar(_enemyProgressBar, _state.CurrentEnemyHealth);
            OnStateUpdate?.Invoke(_state);
            OnStageCompleted?.Invoke();
            yield return null;
        }

        public override void UpdateState(State state)
        {
            _state = state;
            SetupCurrentSequenceElement();
            UpdateHealthBar(_playerProgressBar, _state.CurrentPlayerHealth);
            UpdateHealthBar(_enemyProgressBar, _state.CurrentEnemyHealth);
            
            // If a restored state is already won, the items are left unclickable.
            if (CheckWin())
            {
                foreach (var clickItem in _clickItems)
                    clickItem.GetImage.raycastTarget = false;
            }
        }

        private void SetupCurrentSequenceElement()
        {
            // The round index wraps after the last group, so with three groups index 3 becomes 0.
            // The change is published so the saved state matches what is shown.
            if (_state.CurrentSequenceElementIndex > _clickSequence.Length - 1)
            {
                _state.CurrentSequenceElementIndex = 0;
                OnStateUpdate?.Invoke(_state);
            }
            var sequenceElement = _clickSequence[_state.CurrentSequenceElementIndex];
            // The correct item shows the same sprite as the task, which is what the player has to
            // match.
            _clickItems[sequenceElement.GetCorrectItemId].GetImage.sprite = sequenceElement.GetTaskSprite;
            var counter = 0;
            for (var i = 0; i < _clickItems.Length; i++)
            {
                if (i == sequenceElement.GetCorrectItemId)
                    continue;

                _clickItems[i].GetImage.sprite = sequenceElement.GetWrongItemSprites[counter];
                counter++;
            }

            _task.sprite = sequenceElement.GetTaskSprite;
        }

        private void CheckClick(int index)
        {
            // The group is read before the index moves, so the click is judged on the round on
            // screen while the later setup shows the next round.
            var sequenceElement = _clickSequence[_state.CurrentSequenceElementIndex];
            _state.CurrentSequenceElementIndex++;
            if (index == sequenceElement.GetCorrectItemId)
            {
                _state.CurrentEnemyHealth--;
                OnStateUpdate?.Invoke(_state);
                UpdateHealthBar(_enemyProgressBar, _state.CurrentEnemyHealth);
                
                // A winning click completes the stage at once, without running the correct steps.
                if (CheckWin())
                {
                    OnStageCompleted?.Invoke();
                    return;
                }

                LockController.Instance.Lock(this);
                Executor.Execute(sequenceElement.GetCorrectSteps, gameObject, () =>
                {
                    LockController.Instance.UnLock(this);
                    SetupCurrentSequenceElement();
                });
            }
            else
            {
                _state.CurrentPlayerHealth--;
                OnStateUpdate?.Invoke(_state);
                UpdateHealthBar(_playerProgressBar, _state.CurrentPlayerHealth);
                
                LockController.Instance.Lock(this);
                Executor.Execute(sequenceElement.GetWrongSteps, gameObject, () =>
                {
                    LockController.Instance.UnLock(this);
                    
                    // The loss is checked only after the wrong steps have played and input has
                    // been unlocked.
                    if (_state.CurrentPlayerHealth == 0)
                    {
                        OnStageFailed.Invoke();
                        return;
                    }

                    SetupCurrentSequenceElement();
                });
            }
        }

        private void UpdateHealthBar(Image healthBar, int health)
        {
            // Fill is health divided by the round count, so 3 of 5 gives 0.6.
            healthBar.fillAmount = ((float) health /_clickSequence.Length);
        }
    }
}
