/*
 * Lets the player swap items between containers, two at a time, until each item sits in its
 * correct container. Clicks go through CheckClick: the first click selects an item, and a second
 * click on another misplaced item tweens both into each other's containers through a temporary
 * parent, then exchanges their container numbers. _isSwapping blocks clicks and resets while
 * tweens run, and LockController is locked when a swap begins. CorrectSwap and
 * MoveToStartPositions move every affected item at once and raise OnSwap after the last tween
 * finishes. Init supplies the item and container lists that every other method indexes.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace DorvaFen.mg_constancesstory.Scripts
{
    public class MgConstancesStorySwapController : MonoBehaviour
    {
        [SerializeField] private float _moveDuration = 1.0f;
        [SerializeField] private Transform _tempParent;
        [SerializeField] private PointerEventsHandler _wrongZone;

        [SerializeField] private AudioClip _firstClickSound;
        [SerializeField] private AudioClip _secondClickSound;

        public event Action OnSwap;
        public event Action OnCorrectSwap;

        /// <summary>
        /// Container numbers stored on items are indexes into _containers.
        /// </summary>
        private List<MgConstancesStorySwapItem> _swapItems;
        private List<MgConstancesStoryContainer> _containers;
        /// <summary>
        /// The item chosen by the first click. It stays set until a second click swaps or deselects
        /// it, or until the wrong zone is clicked.
        /// </summary>
        private MgConstancesStorySwapItem _firstItem;
        private bool _isSwapping;
        public List<MgConstancesStorySwapItem> GetItems => _swapItems;
        public List<MgConstancesStoryContainer> GetContainers => _containers;
        public float GetMoveDuration => _moveDuration;

        public void Init(List<MgConstancesStorySwapItem> swapItems,List<MgConstancesStoryContainer> containers)
        {
            _swapItems = swapItems;

            _wrongZone.OnMouseClick += ResetChoice;
            
            foreach (var item in _swapItems)
            {
                item.OnMouseClick += CheckClick;
            }

            _containers = containers;
        }

        /// <summary>
        /// Sends every misplaced item to its correct container and removes each one's clickable
        /// state before it moves.
        /// </summary>
        public void CorrectSwap()
        {
            LockController.Instance.Lock(this);
            _isSwapping = true;
            // Shared by all the move callbacks; the unlock only runs when the count equals the
            // number of items being moved.
            var movedItemsCount = 0;
            var itemsToMoveCount = _swapItems.FindAll(i => i.GetSwapItemInfo.CurrentContainerNumber != i.GetCorrectContainerNumber()).Count;
            
            foreach (var item in _swapItems)
            {
                var itemCorrectContainerNumber = item.GetCorrectContainerNumber();
                
                if (item.GetSwapItemInfo.CurrentContainerNumber != itemCorrectContainerNumber)
                {
                    var container = _containers[itemCorrectContainerNumber];
                    item.SetSwapState(false);
                    
                    MoveToNewPosition(item, container.transform, itemCorrectContainerNumber, () =>
                    {
                        movedItemsCount++;

                        if (movedItemsCount == itemsToMoveCount)
                        {
                            _isSwapping = false;
                            OnSwap?.Invoke();
                            LockController.Instance.UnLock(this);
                        }
                    });
                }
            }
        }

        public void MoveToStartPositions()
        {
            // Shared by all the move callbacks; the unlock only runs when every moved item is done.
            var movedItemsCount = 0;
            // Only items away from their start container move, and the count decides when the last
            // callback unlocks.
            var itemsToMoveCount = _swapItems.FindAll(i => i.GetSwapItemInfo.CurrentContainerNumber != i.GetSwapItemInfo.StartContainerNumber).Count;

            foreach (var item in _swapItems)
            {
                var itemStartContainerNumber = item.GetSwapItemInfo.StartContainerNumber;
                
                if (item.GetSwapItemInfo.CurrentContainerNumber != itemStartContainerNumber)
                {
                    var container = _containers[itemStartContainerNumber];
                    
                    // An item currently in its correct container was made unclickable, and that
                    // dropped its subscribers. It is re-enabled and subscribed to CheckClick again
                    // before moving back.
                    if (item.GetSwapItemInfo.CurrentContainerNumber == item.GetCorrectContainerNumber())
                    {
                        item.SetSwapState(true);
                        item.OnMouseClick += CheckClick;
                    }

                    MoveToNewPosition(item, container.transform, itemStartContainerNumber, () =>
                    {
                        movedItemsCount++;

                        if (movedItemsCount == itemsToMoveCount)
                        {
                            _isSwapping = false;
                            OnSwap?.Invoke();
                            LockController.Instance.UnLock(this);
                        }
                    });
                }
            }
        }

        private void CheckClick(MgConstancesStorySwapItem item)
        {
            if (_isSwapping)
            {
                return;
            }

            // If no item is selected, this click selects. A different item that is not yet
            // correctly placed triggers a swap. Clicking the selected item again, or a correctly
            // placed item, clears the selection.
            if (_firstItem == null)
            {
                AudioSystem.Instance.PlayEffectSound(_firstClickSound);
                _firstItem = item;
                _firstItem.SetClickLightState(true);
            }
            else if (item != _firstItem && item.GetSwapItemInfo.CurrentContainerNumber != item.GetCorrectContainerNumber())
            {
                AudioSystem.Instance.PlayEffectSound(_secondClickSound);
                item.SetClickLightState(true);
                Swap(item);
            }
            else
            {
                _firstItem.SetClickLightState(false);
                _firstItem = null;
            }
        }
        
        /// <summary>
        /// Clears a pending selection when the wrong zone is clicked, but never while a swap is
        /// running. The implicit bool test on the item treats a destroyed object as empty.
        /// </summary>
        private void ResetChoice(PointerEventsHandler handler)
        {
            if (!_firstItem || _isSwapping)
            {
                return;
            }
            
            _firstItem = null;
        }
        
        private void Swap(MgConstancesStorySwapItem secondItem)
        {
            LockController.Instance.Lock(this);
            _isSwapping = true;
            // Containers are looked up from the items' current numbers before anything moves,
            // because the numbers are only exchanged after the tween.
            var firstItemContainer = _containers[_firstItem.GetSwapItemInfo.CurrentContainerNumber];
            var secondItemContainer = _containers[secondItem.GetSwapItemInfo.CurrentContainerNumber];
            var firstItemTransform = _firstItem.transform;
            var secondItemTransform = secondItem.transform;
            
            firstItemTransform.SetParent(_tempParent);
            // Both tweens use _moveDuration, so the completion of the second tween stands for
            // both.
            firstItemTransform.DOMove(secondItemContainer.transform.position, _moveDuration);

            secondItemTransform.SetParent(_tempParent);
            secondItemTransform.DOMove(firstItemContainer.transform.position, _moveDuration).OnComplete(() =>
            {
                var firstInfo = _firstItem.GetSwapItemInfo;
                var secondInfo = secondItem.GetSwapItemInfo;
                // Each item takes the other's old container number. Both are read before either is
                // written, so the exchange is not lost.
                var firstItemCurrentContainerNumber = secondItem.GetSwapItemInfo.CurrentContainerNumber;
                var secondItemCurrentContainerNumber = _firstItem.GetSwapItemInfo.CurrentContainerNumber;
                firstInfo.CurrentContainerNumber = firstItemCurrentContainerNumber;
                secondInfo.CurrentContainerNumber = secondItemCurrentContainerNumber;
                
                firstItemTransform.SetParent(secondItemContainer.transform);
                secondItemTransform.SetParent(firstItemContainer.transform);
                // Runs before _firstItem is cleared, because CheckContainer reads it.
                CheckContainers(secondItem);
                OnSwap?.Invoke();
                _firstItem.SetClickLightState(false);
                secondItem.SetClickLightState(false);
                _firstItem = null;
                _isSwapping = false;
            });
        }

        private void MoveToNewPosition(MgConstancesStorySwapItem item, Transform container, int newIndex, Action onComplete = null)
        {
            item.transform.SetParent(_tempParent);
            // The new container number is written before the tween, so checks made during the move
            // already see the destination.
            item.GetSwapItemInfo.CurrentContainerNumber = newIndex;
            item.transform.DOMove(container.transform.position, _moveDuration).OnComplete(() =>
            {
                // The callback runs before reparenting, so the last item is still under
                // _tempParent when OnSwap fires from it.
                onComplete?.Invoke();
                item.transform.SetParent(container);
            });
        }
        
        private void CheckContainers(MgConstancesStorySwapItem secondItem)
        {
            CheckContainer(_firstItem);
            CheckContainer(secondItem);
        }

        private void CheckContainer(MgConstancesStorySwapItem item)
        {
            // A correctly placed item becomes unclickable and raises OnCorrectSwap. Otherwise the
            // lock taken in Swap is released, once for each item that is not yet correct.
            if (item.GetSwapItemInfo.CurrentContainerNumber == item.GetCorrectContainerNumber())
            {
                item.SetSwapState(false);
                OnCorrectSwap?.Invoke();
            }
            else
            {
                LockController.Instance.UnLock(this);
            }
        }
    }
}
