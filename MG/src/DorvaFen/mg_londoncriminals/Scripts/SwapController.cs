/*
 * Lets the player swap pairs of same-type items between containers until each item sits in its
 * correct container. Awake builds the container list from the Inspector pairs, gives item i
 * container i as both start and current position, and turns each pair's correct container into an
 * index. A first click selects an item; a second click on a different item of the same type starts
 * a tweened swap through a temporary parent. Clicking the same item or one of the other type, or
 * clicking either board, drops the selection. OnSwap fires after moves, and an item that lands in
 * its correct container is disabled and raises OnCorrectSwap.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace DorvaFen.mg_londoncriminals.Scripts
{
    public class SwapController : MonoBehaviour
    {
        /// <summary>
        /// Items sit under this transform while they tween and are reparented to their target
        /// container when the tween ends.
        /// </summary>
        [SerializeField] private Transform _tempParent;
        [SerializeField] private float _moveDuration = 0.8f;
        [SerializeField] private PointerEventsHandler _leftBoard;
        [SerializeField] private PointerEventsHandler _rightBoard;
        [SerializeField] private AudioClip _firstClick;
        [SerializeField] private AudioClip _secondClick;
        private List<SwapItem> _items;
        /// <summary>
        /// Each entry pairs a container with the container its item belongs in, and list order
        /// defines the container indices.
        /// </summary>
        [SerializeField] private List<ContainersInfo> _containersInfo;
        private List<Container> _containers;
        /// <summary>
        /// The selected item waiting for a partner, or null.
        /// </summary>
        private SwapItem _firstItem;
        /// <summary>
        /// True during a move; clicks and board resets are ignored meanwhile.
        /// </summary>
        private bool _isSwapping;

        public event Action OnCorrectSwap;
        public event Action OnSwap;

        private void Awake()
        {
            _containers = new List<Container>();
            _items = new List<SwapItem>();

            for (int i = 0; i < _containersInfo.Count; i++)
                _containers.Add(_containersInfo[i].Container);

            for (int i = 0; i < _containers.Count; i++)
            {
                // Each container supplies one item, so item i starts in container i.
                _items.Add(_containers[i].GetSwapItem());
                _items[i].GetSwapItemInfo.StartContainerNumber = i;
                _items[i].GetSwapItemInfo.CurrentContainerNumber = i;
                // Example: if the entry for container 2 names container 0 as correct, item 2 gets
                // correct index 0. A correct container that is missing from the list yields -1.
                var correctContainer = _containersInfo.Find(x => x.Container == _containers[i]).CorrectContainer;
                var correctContainerIndex = _containers.FindIndex(x => x == correctContainer);
                _items[i].SetCorrectContainerNumber(correctContainerIndex);
                _items[i].OnMouseClick += CheckClick;
            }
        }

        public void Init()
        {
            // A click on either board clears a pending selection.
            _leftBoard.OnMouseClick += ResetChoice;
            _rightBoard.OnMouseClick += ResetChoice;
        }

        public List<SwapItem> GetItems => _items;
        public List<Container> GetContainers => _containers;
        public float GetMoveDuration => _moveDuration;

        public void CorrectSwap(Action onComplete = null)
        {
            // Shared with the move callbacks. onComplete fires when the counter reaches the item
            // count, and items already in place count at once.
            var movedItems = 0;

            foreach (var item in _items)
            {
                var correctContainerNumber = item.GetCorrectContainerNumber();

                if (item.GetSwapItemInfo.CurrentContainerNumber == correctContainerNumber)
                {
                    movedItems++;
                    if (movedItems == _items.Count)
                        onComplete?.Invoke();
                }
                else
                {
                    var correctContainer = _containers[correctContainerNumber];
                    MoveToNewPosition(item, correctContainer.transform, correctContainerNumber, () =>
                    {
                        movedItems++;
                        if (movedItems == _items.Count)
                            onComplete?.Invoke();
                    });

                    // The item is disabled straight away, before its move finishes.
                    item.SetSwapState(false);
                }
            }
        }

        public void MoveToStartPositions(Action onComplete = null)
        {
            var movedItems = 0;

            foreach (var item in _items)
            {
                var startContainerNumber = item.GetSwapItemInfo.StartContainerNumber;

                if (item.GetSwapItemInfo.CurrentContainerNumber == startContainerNumber)
                {
                    movedItems++;
                    if (movedItems == _items.Count)
                        onComplete?.Invoke();
                }
                else
                {
                    var newContainer = _containers[startContainerNumber];
                    // An item leaving its correct container is made swappable and subscribed to
                    // CheckClick.
                    if (item.GetSwapItemInfo.CurrentContainerNumber == item.GetCorrectContainerNumber())
                    {
                        item.SetSwapState(true);
                        item.OnMouseClick += CheckClick;
                    }

                    MoveToNewPosition(item, newContainer.transform, startContainerNumber, () =>
                    {
                        movedItems++;
                        if (movedItems == _items.Count)
                            onComplete?.Invoke();
                    });
                }
            }
        }

        private void CheckClick(SwapItem item)
        {
            if (_isSwapping)
                return;

            // First click: select the item and show its back.
            if (_firstItem == null)
            {
                _firstItem = item;
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_firstClick);
                _firstItem.SetItemBackState(true);
            }
            else
            {
                // Clicking the same item again, or an item of the other type, cancels the
                // selection.
                if (item == _firstItem || item.GetSwapItemType() != _firstItem.GetSwapItemType())
                {
                    _firstItem.SetItemBackState(false);
                    _firstItem = null;
                }
                else
                {
                    StaticInstance<AudioSystem>.Instance.PlayEffectSound(_secondClick);
                    item.SetItemBackState(true);
                    Swap(item);
                }
            }
        }

        private void ResetChoice(PointerEventsHandler handler)
        {
            // Uses Unity's null check: with nothing selected there is nothing to clear.
            if (!_firstItem || _isSwapping)
                return;

            _firstItem.SetItemBackState(false);
            _firstItem = null;
        }

        private void Swap(SwapItem secondItem)
        {
            _isSwapping = true;
            LockController.Instance.Lock(this);
            // Containers are looked up by the current indices before the tween, because the
            // indices are exchanged only when it ends.
            var firstItemContainer = _containers[_firstItem.GetSwapItemInfo.CurrentContainerNumber];
            var secondItemContainer = _containers[secondItem.GetSwapItemInfo.CurrentContainerNumber];
            var firstItemTransform = _firstItem.transform;
            var secondItemTransform = secondItem.transform;
            firstItemTransform.SetParent(_tempParent);
            firstItemTransform.DOMove(secondItemContainer.transform.position, _moveDuration);

            secondItemTransform.SetParent(_tempParent);
            // Only the second tween carries the completion step; both use _moveDuration and start
            // together.
            secondItemTransform.DOMove(firstItemContainer.transform.position, _moveDuration).OnComplete(() =>
            {
                (_firstItem.GetSwapItemInfo.CurrentContainerNumber,
                        secondItem.GetSwapItemInfo.CurrentContainerNumber) =
                    (secondItem.GetSwapItemInfo.CurrentContainerNumber,
                        _firstItem.GetSwapItemInfo.CurrentContainerNumber);

                // Each item takes the other's container as parent, which matches the exchanged
                // indices.
                firstItemTransform.SetParent(secondItemContainer.transform);
                secondItemTransform.SetParent(firstItemContainer.transform);
                // Runs after the index exchange, so each item is judged by its new container.
                CheckContainers(secondItem);
                OnSwap?.Invoke();
                _firstItem.SetItemBackState(false);
                secondItem.SetItemBackState(false);
                // Cleared only at the end because CheckContainers reads _firstItem.
                _firstItem = null;
                _isSwapping = false;
                LockController.Instance.UnLock(this);
            });
        }

        private void MoveToNewPosition(SwapItem item, Transform container, int newIndex, Action onComplete = null)
        {
            _isSwapping = true;
            item.transform.SetParent(_tempParent);
            item.SetItemBackState(false);
            // The index changes and OnSwap fires before the tween starts, so listeners see the
            // target position at once.
            item.GetSwapItemInfo.CurrentContainerNumber = newIndex;
            OnSwap?.Invoke();
            item.transform.DOMove(container.transform.position, _moveDuration).OnComplete(() =>
            {
                item.transform.SetParent(container);
                _isSwapping = false;
                onComplete?.Invoke();
            });
        }

        private void CheckContainers(SwapItem secondItem)
        {
            CheckContainer(_firstItem);
            CheckContainer(secondItem);
        }

        private void CheckContainer(SwapItem item)
        {
            // Example: an item with correct index 3 that arrives in container 3 is disabled and
            // counted.
            if (item.GetSwapItemInfo.CurrentContainerNumber == item.GetCorrectContainerNumber())
            {
                item.SetSwapState(false);
                OnCorrectSwap?.Invoke();
            }
        }
    }
}
