/*
 * Runs a two-phase puzzle on an array of click and swap dependencies. In turn 0 each click item is
 * clicked once: it is marked placed, an optional particle plays first, and then its index is saved
 * and its slot shows the correct sprite. Once every item is placed, turn 1 is saved. The slots fly
 * and scale onto the swap items' backs, the swap panel appears and the swap items animate in. In
 * turn 1 two swap items are selected in turn and exchanged. The puzzle is won when every swap
 * item's current index equals its correct index. LockController locks input while these animations
 * run.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Interactives;
using UnityEngine;
using UnityEngine.UI;

namespace InteractivesLibrary.InteractiveThinkingOver.Scripts
{
    public class InteractiveThinkingOver : InteractiveWithState<InteractiveThinkingOver.State>
    {
        public class State
        {
            public int CurrentTurn;
            /// <summary>
            /// Dependency indexes whose click item has been placed, in click order; restored on
            /// load and compared with the array length.
            /// </summary>
            public List<int> PlacedClickItemIndexes = new List<int>();
        }

        [SerializeField] private ClickSwapDependency[] _clickSwapDependencies;
        [SerializeField] private CanvasGroup _clickTurn;
        [SerializeField] private CanvasGroup _swapTurn;
        [SerializeField] private AudioClip _clickSound;
        [SerializeField] private AudioClip _swapSound;
        [SerializeField] private List<ActionStep> _swapTurnStartSteps;

        /// <summary>
        /// The swap item selected first, or null while nothing is selected.
        /// </summary>
        private InteractiveThinkingOverSwapItem _firstSwapItem;
        private const float TWEEN_TIME = 1;
        private const float SCALE_VALUE = 1.2f;
        /// <summary>
        /// Ratio of a swap item's back width to a slot's width; for example 200 over 100 gives 2,
        /// so a flying slot doubles in size to match the back.
        /// </summary>
        private float _scale;

        public override List<GameObject> GetHintObject()
        {
            if (_state.CurrentTurn == 0)
            {
                // Turn 0 hints the first click item that is not yet placed.
                var findPair = Array.Find(_clickSwapDependencies, x => !x.GetClickDependency.GetClickItem.IsPlaced);
                var objects = new List<GameObject>();
                objects.Add(findPair.GetClickDependency.GetClickItem.gameObject);

                return objects;
            }

            // Later turns hint the first misplaced swap item together with the item now at its
            // correct position, which is the one it should be swapped with.
            var findSwapPair = Array.Find(_clickSwapDependencies, x => !x.GetSwapDependency.GetSwapItem.IsPlaced);
            if (findSwapPair != null)
            {
                var objects = new List<GameObject>();
                objects.Add(findSwapPair.GetSwapDependency.GetSwapItem.gameObject);
                objects.Add(_clickSwapDependencies[findSwapPair.GetSwapDependency.GetCorrectIndex]
                    .GetSwapDependency.GetSwapItem.gameObject);

                return objects;
            }

            return new List<GameObject>();
        }

        protected override State GetDefaultState()
        {
            return new State();
        }

        protected override void LoadState()
        {
            // Measured from the first dependency only, so all slots and backs are expected to
            // share these sizes.
            _scale = _clickSwapDependencies[0].GetSwapDependency.GetSwapItem.GetItemOnBack.rect.width /
                     ((RectTransform)_clickSwapDependencies[0].GetClickDependency.GetSlot.transform).rect.width;

            for (var i = 0; i < _clickSwapDependencies.Length; i++)
            {
                // Swap items are subscribed in every turn; the swap order is not part of State, so
                // each item starts with its array position as its current index.
                _clickSwapDependencies[i].GetSwapDependency.GetSwapItem.OnMouseClick += CheckClick;
                _clickSwapDependencies[i].GetSwapDependency.GetSwapItem.Init(
                    _clickSwapDependencies[i].GetSwapDependency.GetCorrectIndex,
                    i);
            }

            if (_state.CurrentTurn == 0)
            {
                foreach (var item in _clickSwapDependencies)
                {
                    // Click items are subscribed only while turn 0 is active.
                    item.GetClickDependency.GetClickItem.OnMouseClick += CheckClick;
                }

                SetUpPlacedClickItems();

                _clickTurn.gameObject.SetActive(true);
            }

            else if (_state.CurrentTurn == 1)
            {
                // Turn 1 is restored in its final look at once, without the intro tweens.
                _swapTurn.gameObject.SetActive(true);

                foreach (var item in _clickSwapDependencies)
                {
                    item.GetSwapDependency.GetSwapItem.SetSwapItemWithoutAnimation();
                }
            }
        }

        protected override bool CheckWin()
        {
            // True when no swap item is away from its correct index.
            return !Array.Exists(_clickSwapDependencies,
                x => x.GetSwapDependency.GetSwapItem.CurrentIndex !=
                     x.GetSwapDependency.GetCorrectIndex);
        }

        protected override void Win()
        {
            LockController.Instance.Lock(this);
            // Counts finished return tweens; the win action appears and the lock is released only
            // after the last one.
            var animatedSwapItems = 0;

            foreach (var swapElement in _clickSwapDependencies)
            {
                swapElement.GetSwapDependency.GetSwapItem.ReturnToStartPosition(TWEEN_TIME, () =>
                {
                    animatedSwapItems += 1;

                    if (animatedSwapItems == _clickSwapDependencies.Length)
                    {
                        LockController.Instance.UnLock(this);
                        _winAction.SetActive(true);
                    }
                });
            }
        }

        private void CheckClick(InteractiveThinkingOverClickItem item)
        {
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_clickSound);

            // Found by reference; the index is what is saved and later restored.
            var index = Array.FindIndex(_clickSwapDependencies,
                x => x.GetClickDependency.GetClickItem == item);

            LockController.Instance.Lock(this);
            // Marking the item placed at once turns off its raycast target, so it cannot be
            // clicked again while the particle plays.
            item.SetItemPlaced();

            // With a particle, saving, unlocking and the slot sprite change wait for the
            // particle's main duration; the return skips the immediate path below.
            if (_clickSwapDependencies[index].GetClickDependency.GetMovingParticle != null)
            {
                _clickSwapDependencies[index].GetClickDependency.GetMovingParticle.Play();
                DOVirtual.DelayedCall(
                    _clickSwapDependencies[index].GetClickDependency.GetMovingParticle.main.duration,
                    () =>
                    {
                        _state.PlacedClickItemIndexes.Add(index);
                        SaveState();
                        LockController.Instance.UnLock(this);
                        _clickSwapDependencies[index].GetClickDependency.GetSlot.sprite =
                            _clickSwapDependencies[index].GetClickDependency.GetCorrectImage;
                        CheckPlacedItems();
                    });
                return;
            }

            _state.PlacedClickItemIndexes.Add(index);
            SaveState();
            LockController.Instance.UnLock(this);
            _clickSwapDependencies[index].GetClickDependency.GetSlot.sprite =
                _clickSwapDependencies[index].GetClickDependency.GetCorrectImage;

            CheckPlacedItems();
        }

        private void CheckPlacedItems()
        {
            // Only the click that places the last item moves on to the swap phase.
            if (_state.PlacedClickItemIndexes.Count != _clickSwapDependencies.Length)
            {
                return;
            }

            LockController.Instance.Lock(this);
            // The new turn is saved before the move tweens, so a reload during them opens the swap
            // phase directly.
            _state.CurrentTurn++;
            SaveState();
            var movedItems = 0;

            foreach (var item in _clickSwapDependencies)
            {
                var movedItem = item.GetClickDependency.GetSlot.transform;
                var endPosition = item.GetSwapDependency.GetSwapItem.GetItemOnBack;

                // Each slot flies to its own swap item's back position and hides itself when it
                // arrives.
                movedItem.DOMove(endPosition.position, TWEEN_TIME)
                    .OnComplete(() =>
                    {
                        item.GetClickDependency.GetSlot.gameObject.SetActive(false);
                        movedItems += 1;

                        // The swap phase starts once, after the last slot has arrived.
                        if (movedItems == _clickSwapDependencies.Length)
                        {
                            _swapTurn.gameObject.SetActive(true);

                            AnimateSwapItems();
                        }
                    });

                movedItem.DOScale(_scale, TWEEN_TIME);
            }
        }

        private void AnimateSwapItems()
        {
            var animatedSwapItems = 0;

            foreach (var swapElement in _clickSwapDependencies)
            {
                var setUpPosition = swapElement.GetSwapDependency.GetSwapItem;
                setUpPosition.SetUpPosition(TWEEN_TIME, () =>
                {
                    animatedSwapItems += 1;

                    if (animatedSwapItems == _clickSwapDependencies.Length)
                    {
                        // The lock taken in CheckPlacedItems is released only after every swap
                        // item has finished its intro and the start steps have run.
                        Executor.Execute(_swapTurnStartSteps);
                        LockController.Instance.UnLock(this);
                    }
                });
            }
        }

        private void SetUpPlacedClickItems()
        {
            // Restores turn 0 progress by reapplying the placed flag and the correct sprite
            // without animation.
            foreach (var index in _state.PlacedClickItemIndexes)
            {
                _clickSwapDependencies[index].GetClickDependency.GetClickItem.SetItemPlaced();
                _clickSwapDependencies[index].GetClickDependency.GetSlot.sprite =
                    _clickSwapDependencies[index].GetClickDependency.GetCorrectImage;
            }
        }

        private void CheckClick(InteractiveThinkingOverSwapItem item)
        {
            // First selection: the item is scaled to 1.2 at once with zero duration and brought to
            // the front.
            if (_firstSwapItem == null)
            {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_clickSound);

                _firstSwapItem = item;
                var firstItemTransform = _firstSwapItem.transform;
                firstItemTransform.DOScale(SCALE_VALUE, 0);

                firstItemTransform.SetAsLastSibling();

                return;
            }

            // Clicking the selected item again clears the selection and restores its scale.
            if (_firstSwapItem == item)
            {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_clickSound);

                _firstSwapItem.transform.DOScale(1, 0);
                _firstSwapItem = null;

                return;
            }

            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_swapSound);

            // Brings the second item to the front as well before both items move.
            item.transform.SetAsLastSibling();
            _firstSwapItem.transform.DOScale(1, 0);
            SwapItems(item);
        }

        private void SwapItems(InteractiveThinkingOverSwapItem secondItem)
        {
            LockController.Instance.Lock(this);
            // Both positions are read before any tween starts, so each item heads for the other's
            // original spot.
            var firstItemPosition = _firstSwapItem.transform.position;
            var secondItemPosition = secondItem.transform.position;
            
            (_firstSwapItem.CurrentIndex, secondItem.CurrentIndex) =
                (secondItem.CurrentIndex, _firstSwapItem.CurrentIndex);

            (_clickSwapDependencies[_firstSwapItem.CurrentIndex], _clickSwapDependencies[secondItem.CurrentIndex]) =
                (_clickSwapDependencies[secondItem.CurrentIndex], _clickSwapDependencies[_firstSwapItem.CurrentIndex]);

            // Example: the first item at index 0 and the second at 2 swap indexes to 2 and 0, and
            // the array entries at 2 and 0 swap too. Entry k then holds the dependency whose item
            // now sits at position k, which the hint lookup relies on.
            _firstSwapItem.transform.DOMove(secondItemPosition, TWEEN_TIME)
                .OnComplete(() =>
                {
                    // Only the first item's tween clears the selection, releases the lock and
                    // checks for the win.
                    _firstSwapItem.CheckCurrentIndex();
                    _firstSwapItem = null;
                    LockController.Instance.UnLock(this);

                    if (CheckWin())
                        Win();
                });

            secondItem.transform.DOMove(firstItemPosition, TWEEN_TIME)
                .OnComplete(secondItem.CheckCurrentIndex);
        }
    }
}
