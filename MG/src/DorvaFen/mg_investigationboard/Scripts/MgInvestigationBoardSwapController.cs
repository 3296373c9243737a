/*
 * Manages two-click swapping of items between board containers and reports progress through
 * events. Init builds the container and item lists from the inspector pairs, numbers each item's
 * start and current container by its index, and resolves its correct container to an index. A
 * first click selects and lights an item; a second click on another item of the same type tweens
 * both into each other's containers, after which each is checked, locked if correct, and OnSwap is
 * raised. The _isSwapping flag blocks clicks while tweens run, and CorrectSwap and
 * MoveToStartPositions move every misplaced item at once.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace DorvaFen.mg_investigationboard.Scripts
{
    
    /// <summary>
    /// Контроллер замены объектов мини-игры
    /// </summary>
    public class MgInvestigationBoardSwapController : MonoBehaviour
    {
        public event Action OnCorrectSwap;
        public event Action OnSwap;
        
        [SerializeField] private Transform _tempParent;
        [SerializeField] private PointerEventsHandler _board;
        /// <summary>
        /// Each entry pairs a container with the container its item belongs in; list order sets the
        /// container numbers.
        /// </summary>
        [SerializeField] private List<ContainersInfo> _containersInfo;
        [SerializeField] private AudioClip _сlickSound;
        [SerializeField] private AudioClip _setNewPositionsSound;
        [SerializeField] private AudioClip _correctSwap;
        [SerializeField] private float _moveDuration = .8f;

        private List<MgInvestigationBoardSwapItem> _items;
        private List<MgInvestigationBoardContainer> _containers;
        /// <summary>
        /// The item chosen by the first click, or null when nothing is selected.
        /// </summary>
        private MgInvestigationBoardSwapItem _firstItem;
        private bool _isSwapping;

        public void Init()
        {
            _containers = new List<MgInvestigationBoardContainer>();
            _items = new List<MgInvestigationBoardSwapItem>();
            for (int i = 0; i < _containersInfo.Count; i++)
            {
                _containers.Add(_containersInfo[i].Container);
            }
            for (int i = 0; i < _containers.Count; i++)
            {
                _items.Add(_containers[i].GetSwapItem());
                // Example: the item found in container 2 starts with start and current number 2.
                _items[i].GetSwapItemInfo.StartContainerNumber = i;
                _items[i].GetSwapItemInfo.CurrentContainerNumber = i;
                var correctContainer = _containersInfo.Find(x => x.Container == _containers[i]).CorrectContainer;
                // Converts the correct container reference to its index; for instance, if
                // container 0's entry names container 3, the item from container 0 must end in
                // container 3.
                int containerNumber = _containers.FindIndex(x => x == correctContainer);
                _items[i].SetCorrectContainerNumber(containerNumber);
                _items[i].OnMouseClick += CheckClick;
            }
            _board.OnMouseClick += ResetChoice;
        }
        
        public List<MgInvestigationBoardSwapItem> GetItems => _items;
        public List<MgInvestigationBoardContainer> GetContainers => _containers;

        public void CorrectSwap(Action onComplete = null)
        {
            int movedItems = 0;
            foreach (var item in _items)
            {
                // A note enlarged over the canvas is closed before its item is moved.
                if(item.HasOpenBigNote)
                    item.CloseBigNote();
                var correctContainerNumber = item.GetCorrectContainerNumber();
                if (item.GetSwapItemInfo.CurrentContainerNumber == correctContainerNumber)
                {
                    // Items already in place count as finished without tweening, so the total
                    // reached in the last tween callback includes them.
                    movedItems ++;
                    continue;
                }
                var newContainer = _containers[correctContainerNumber];
                MoveToNewPosition(item, newContainer.transform, correctContainerNumber, () =>
                {
                    movedItems++;
                    if(movedItems == _items.Count)
                        onComplete?.Invoke();
                });
                // Locks the item with its green light and removes its click subscribers, so it can
                // no longer be selected.
                item.SetSwapState(false);

            }
            AudioSystem.Instance.PlayEffectSound(_correctSwap, false, 1f, 1f);
        }

        public void MoveToStartPositions(Action onComplete = null)
        {
            int movedItems = 0;
            foreach (var item in _items)
            {
                var startContainerNumber = item.GetSwapItemInfo.StartContainerNumber;
                if (item.GetSwapItemInfo.CurrentContainerNumber == startContainerNumber)
                {
                    movedItems ++;
                    if(movedItems == _items.Count)
                        onComplete?.Invoke();
                    continue;
                }
                var startContainer = _containers[startContainerNumber];

                // An item in its correct container was locked and lost its click handler, so it is
                // unlocked and CheckClick is subscribed again before it leaves.
                if (item.GetSwapItemInfo.CurrentContainerNumber == item.GetCorrectContainerNumber())
                {
                    item.SetSwapState(true);
                    item.OnMouseClick += CheckClick;
                }
                
                MoveToNewPosition(item, startContainer.transform,startContainerNumber, () =>
                {
                    movedItems++;
                    if(movedItems == _items.Count)
                        onComplete?.Invoke();
                });

            }
        }

        private void CheckClick(MgInvestigationBoardSwapItem item)
        {
            if(_isSwapping)
                return;
            AudioSystem.Instance.PlayEffectSound(_сlickSound, false, 1f, 1f);
            if (_firstItem == null)
            {
                _firstItem = item;
                _firstItem.SetItemRedLightState(true);
            }
            else if (item == _firstItem || item.GetSwapItemType() != _firstItem.GetSwapItemType())
            {
                // A second click on the same item, or on an item of the other type, cancels the
                // selection instead of swapping.
                _firstItem.SetItemRedLightState(false);
                _firstItem = null;
            }
            else
            {
                item.SetItemRedLightState(true);
                Swap(item);
            }
        }

        private void ResetChoice(PointerEventsHandler handler)
        {
            // Ignored during a swap, so the selection stays until the tween callback clears it.
            if(!_firstItem || _isSwapping)
                return;
            _firstItem.SetItemRedLightState(false);
            _firstItem = null;
        }

        private void Swap(MgInvestigationBoardSwapItem secondItem)
        {
            _isSwapping = true;
            var firstItemContainer = _containers[_firstItem.GetSwapItemInfo.CurrentContainerNumber];
            var secondItemContainer = _containers[secondItem.GetSwapItemInfo.CurrentContainerNumber];
            
            var firstItemTransform = _firstItem.transform;
            var secondItemTransform = secondItem.transform;

            // Both items leave their containers for a shared parent so they can travel freely;
            // they are reparented to the swapped containers when the tween ends.
            firstItemTransform.SetParent(_tempParent);
            firstItemTransform.DOMove(secondItemContainer.transform.position, _moveDuration);
            secondItemTransform.SetParent(_tempParent);
            // Only the second tween carries the callback; both use the same duration, so both
            // items have arrived when it runs.
            secondItemTransform.DOMove(firstItemContainer.transform.position, _moveDuration).OnComplete(() =>
            {
                // Container numbers are exchanged only now, so saved state reflects the swap after
                // the animation; the first item's old number is held aside before it is
                // overwritten.
                int firstContainerNumber = _firstItem.GetSwapItemInfo.CurrentContainerNumber;
                _firstItem.GetSwapItemInfo.CurrentContainerNumber = secondItem.GetSwapItemInfo.CurrentContainerNumber;
                secondItem.GetSwapItemInfo.CurrentContainerNumber = firstContainerNumber;
                firstItemTransform.SetParent(secondItemContainer.transform);
                secondItemTransform.SetParent(firstItemContainer.transform);
                
                AudioSystem.Instance.PlayEffectSound(_setNewPositionsSound, false, 1f, 1f);
                CheckContainers(secondItem);
                OnSwap?.Invoke();
                _firstItem.SetItemRedLightState(false);
                secondItem.SetItemRedLightState(false);
                _firstItem = null;
                _isSwapping = false;
            });
        }

        private void MoveToNewPosition(MgInvestigationBoardSwapItem item, Transform container, int newIndex , Action onComplete = null)
        {
            _isSwapping = true;
            item.transform.SetParent(_tempParent);
            item.SetItemRedLightState(false);
            // Unlike Swap, the new container number is recorded and OnSwap raised before the
            // tween, so saved state already shows the destination.
            item.GetSwapItemInfo.CurrentContainerNumber = newIndex;
            OnSwap?.Invoke();
            item.transform.DOMove(container.transform.position, _moveDuration).OnComplete(() =>
            {
                item.transform.SetParent(container);
                _isSwapping = false;
                AudioSystem.Instance.PlayEffectSound(_setNewPositionsSound, false, 1f, 1f);
                onComplete?.Invoke();
            });
        }


        private void CheckContainers(MgInvestigationBoardSwapItem secondItem)
        {
            CheckContainer(_firstItem);
            CheckContainer(secondItem);
        }

        /// <summary>
        /// A correct placement plays the success sound, locks the item and raises OnCorrectSwap;
        /// otherwise the item stays swappable.
        /// </summary>
        private void CheckContainer(MgInvestigationBoardSwapItem item)
        {
            if (item.GetSwapItemInfo.CurrentContainerNumber == item.GetCorrectContainerNumber())
            {
                AudioSystem.Instance.PlayEffectSound(_correctSwap, false, 1f, 1f);
                item.SetSwapState(false);
                OnCorrectSwap?.Invoke();
            }
            else
            {
                item.SetSwapState(true);
            }
        }
    }

    [Serializable]
    public class SwapItemInfo
    {
        public int StartContainerNumber;
        /// <summary>
        /// Index into the controller's container list for where the item sits now; this is the
        /// value saved in stage state.
        /// </summary>
        public int CurrentContainerNumber;
    }
}
