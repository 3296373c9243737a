/*
 * Stage controller for a puzzle where painting pieces are swapped between containers by drag and
 * drop. Each SwapContainer pairs a swap item, a container and the container index where that item
 * belongs, and item i starts in container i. A SwapItemInfo records an item's current and correct
 * container, with CurrentIndex -1 while held, and a SwapContainerInfo counts the items in its
 * container. State holds both lists in _swapContainers order and is pushed through OnStateUpdate
 * after every move; dropping on an occupied container picks the occupant up next.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MG.Base;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DorvaFen.mmg_restorepaintings.Scripts

{
    [Serializable]
    public class SwapContainer
    {
        public MmgRestorePaintingSwapItem SwapItem;
        public MmgRestorePaintingsContainer Container;
        public int CorrectIndex;
    }

    public class MmgRestorePaintingsStage : AMgStageController<MmgRestorePaintingsStage.State>
    {
        [SerializeField] private SwapContainer[] _swapContainers;
        [SerializeField] private Transform _tempParent;
        [SerializeField] private CanvasGroup _paintings;
        
        private const float TWEEN_TIME = 0.8f;
        
        private Coroutine _dragCoroutine;
        private MmgRestorePaintingSwapItem _currentSwapItem;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed;

        public override void Init()
        {
            foreach (SwapContainer swapContainer in _swapContainers)
            {
                // Clicking any item starts moving it; StartMoving ignores clicks while another
                // item is held.
                swapContainer.SwapItem.OnMouseClick += StartMoving;
            }
        }

        public override IMgStageState GetDefaultState()
        {
            State state = new State()
            {
                SwapItemInfos = new List<SwapItemInfo>(), SwapContainerInfos = new List<SwapContainerInfo>()
            };

            for (int i = 0; i < _swapContainers.Length; i++)
            {
                // The new info objects are assigned to the components and also added to the state,
                // so both refer to the same objects and later changes on the components show up in
                // the state.
                _swapContainers[i].SwapItem.SwapItemInfo = new SwapItemInfo()
                {
                    CorrectIndex = _swapContainers[i].CorrectIndex,
                    CurrentIndex = i
                };
                _swapContainers[i].Container.SwapContainerInfo = new SwapContainerInfo()
                {
                    ItemsCount = 1
                };

                state.SwapItemInfos.Add(_swapContainers[i].SwapItem.SwapItemInfo);
                state.SwapContainerInfos.Add(_swapContainers[i].Container.SwapContainerInfo);
            }

            return state;
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            // Stops any drag in progress and forgets the held item before fading.
            StopAllCoroutines();
            _currentSwapItem = null;
            _paintings.DOFade(isVisible ? 1 : 0, TWEEN_TIME).OnComplete(() =>
            {
                onComplete?.Invoke();
            });
        }

        public override bool CheckWin()
        {
            // Won when no item's CurrentIndex differs from its CorrectIndex.
            return !_state.SwapItemInfos.Exists(x => x.CurrentIndex != x.CorrectIndex);
        }

        public override IEnumerator Skip(bool isChained)
        {
            StopAllCoroutines();
            _paintings.DOFade(0, TWEEN_TIME).OnComplete(() =>
            {
                foreach (SwapContainer swapContainer in _swapContainers)
                {
                    // While the view is faded out, each item is parented under the container at
                    // its own CorrectIndex, marked correct, made unclickable, and that container's
                    // painting is coloured.
                    swapContainer.SwapItem.SetPosition(
                        _swapContainers[swapContainer.SwapItem.SwapItemInfo.CorrectIndex].Container
                            .GetSwapItemBase);
                    swapContainer.SwapItem.SwapItemInfo.CurrentIndex =
                        swapContainer.SwapItem.SwapItemInfo.CorrectIndex;
                    swapContainer.SwapItem.SetItemState(false);
                    swapContainer.Container.SetImageSprite(true);
                }

                SaveSwapItemsAndContainers();

                OnStateUpdate?.Invoke(_state);

                _paintings.DOFade(1, TWEEN_TIME).OnComplete(() =>
                {
                    OnStageCompleted?.Invoke();
                });
            });
            yield return null;
        }

        public override void UpdateState(State state)
        {
            _state = state;
            _currentSwapItem = null;
            LoadSwapItemsAndContainers();
        }

        private void SaveSwapItemsAndContainers()
        {
            // The lists are rebuilt from the components in _swapContainers order, so index i in
            // each list matches slot i.
            _state.SwapItemInfos.Clear();
            _state.SwapContainerInfos.Clear();
            foreach (SwapContainer swapContainer in _swapContainers)
            {
                _state.SwapItemInfos.Add(swapContainer.SwapItem.SwapItemInfo);
                _state.SwapContainerInfos.Add(swapContainer.Container.SwapContainerInfo);
            }

            OnStateUpdate?.Invoke(_state);
        }

        private void LoadSwapItemsAndContainers()
        {
            MmgRestorePaintingSwapItem emptyItem = null;
            for (int i = 0; i < _swapContainers.Length; i++)
            {
                // The lists are read by position and must hold at least as many entries as
                // _swapContainers.
                _swapContainers[i].SwapItem.SwapItemInfo = _state.SwapItemInfos[i];
                _swapContainers[i].Container.SwapContainerInfo = _state.SwapContainerInfos[i];

                // -1 means the state was saved while this item was held; it is placed after the
                // loop into a free container.
                if (_swapContainers[i].SwapItem.SwapItemInfo.CurrentIndex == -1)
                {
                    emptyItem = _swapContainers[i].SwapItem;
                    continue;
                }

                _swapContainers[i].SwapItem.SetPosition(
                    _swapContainers[_swapContainers[i].SwapItem.SwapItemInfo.CurrentIndex].Container.GetSwapItemBase);

                // The container the item sits in shows colour only if the item belongs there;
                // IsCurrentIndexCorrect also sets the item's raycast, so only wrong items stay
                // clickable.
                _swapContainers[_swapContainers[i].SwapItem.SwapItemInfo.CurrentIndex].Container.SetImageSprite(
                    _swapContainers[i].SwapItem.IsCurrentIndexCorrect());
            }

            if (emptyItem != null)
            {
                // The held item goes to the first container with no items, which after a single
                // pick-up is the one it was lifted from. Example: item 2 lifted from container 2
                // leaves ItemsCount 0 there, so it is put back into 2.
                int emptyIndex =
                    Array.FindIndex(_swapContainers, x => x.Container.SwapContainerInfo.ItemsCount == 0);
                emptyItem.SetPosition(_swapContainers[emptyIndex].Container.GetSwapItemBase);
                emptyItem.SwapItemInfo.CurrentIndex = emptyIndex;
                _swapContainers[emptyIndex].Container.SwapContainerInfo.ItemsCount++;

                _swapContainers[emptyIndex].Container.SetImageSprite(emptyItem.IsCurrentIndexCorrect());
                // The repaired placement is saved so the state no longer holds -1.
                SaveSwapItemsAndContainers();
            }
        }

        private void StartMoving(MmgRestorePaintingSwapItem swapItem)
        {
            if (_currentSwapItem != null)
            {
                return;
            }

            _currentSwapItem = swapItem;
            // The source container loses the item, and the item is marked held with -1 and saved
            // before the drag starts.
            _swapContainers[_currentSwapItem.SwapItemInfo.CurrentIndex].Container.SwapContainerInfo.ItemsCount--;
            _currentSwapItem.SwapItemInfo.CurrentIndex = -1;
            SaveSwapItemsAndContainers();
            // Reparenting to _tempParent frees the item from its container, and turning off its
            // raycast lets containers under the pointer receive enter events during the drag.
            _currentSwapItem.transform.SetParent(_tempParent);
            _currentSwapItem.SetItemState(false);
            _dragCoroutine =
                StartCoroutine(
                    DragDropHelpMethods.DragCoroutine(UpdateDragPosition, EndDrag, DRAGTYPE.DEFAULT));
        }

        private void UpdateDragPosition(DRAGTYPE obj)
        {
            CursorManager.Instance.ShowCursor(CURSORTYPE.GET, false);
            Vector2 position = DragDropHelpMethods.GetPointerPosition();
            _currentSwapItem.transform.position = position;
        }

        private void EndDrag(DRAGTYPE obj)
        {
            // The drop target is the first container whose IsPointerAbove is set.
            int swapContainerIndex =
                Array.FindIndex(_swapContainers, x => x.Container.IsPointerAbove);
            if (swapContainerIndex == -1)
            {
                // With no container under the pointer the method returns without stopping the drag
                // coroutine or clearing _currentSwapItem, so the item stays held.
                return;
            }

            // Finds the item already in the target container before the held one is assigned
            // there, so the occupant found is never the dragged item.
            SwapContainer container = Array.Find(_swapContainers,
                x => x.SwapItem.SwapItemInfo.CurrentIndex == swapContainerIndex);
            MmgRestorePaintingSwapItem swapItem = null;
            if (container != null)
            {
                swapItem = container.SwapItem;
            }

            _currentSwapItem.SwapItemInfo.CurrentIndex = swapContainerIndex;
            // Example: A sits in container 0 and B in 1; A is picked up, leaving container 0 at 0,
            // and dropped on 1, which counts 2 until StartMoving lifts B and brings it back to 1,
            // leaving B held for the empty container 0.
            _swapContainers[swapContainerIndex].Container.SwapContainerInfo.ItemsCount++;
            SaveSwapItemsAndContainers();

            _currentSwapItem.SetPosition(_swapContainers[swapContainerIndex].Container.GetSwapItemBase);
            if (_currentSwapItem.IsCurrentIndexCorrect())
            {
                _swapContainers[swapContainerIndex].Container.SetImageSprite(true);

                // On a win the drag ends here and no occupant is picked up.
                if (CheckWin())
                {
                    OnStageCompleted?.Invoke();
                    StopCoroutine(_dragCoroutine);
                    _currentSwapItem = null;
                    CursorManager.Instance.ShowCursor(CURSORTYPE.DEFAULT, false);
                    return;
                }
            }
            else
            {
                // A wrong placement stays clickable so it can be moved again.
                _currentSwapItem.SetItemState(true);
            }

            StopCoroutine(_dragCoroutine);
            _currentSwapItem = null;
            CursorManager.Instance.ShowCursor(CURSORTYPE.DEFAULT, false);

            if (swapItem == null)
            {
                return;
            }

            // Dropping on an occupied container picks up the occupant, so two pieces swap through
            // a second drag.
            StartMoving(swapItem);
        }

        private void OnDisable()
        {
            // Clears references so an item held when the object was disabled is not treated as
            // held afterwards.
            _dragCoroutine = null;
            _currentSwapItem = null;
        }

        public class State : IMgStageState
        {
            public List<SwapItemInfo> SwapItemInfos;
            public List<SwapContainerInfo> SwapContainerInfos;
        }
    }

    /// <summary>
    /// Item position record: CorrectIndex is the container the item belongs in, and CurrentIndex
    /// the one it sits in, or -1 while held.
    /// </summary>
    [Serializable]
    public class SwapItemInfo
    {
        private int _currentIndex;
        private int _correctIndex;
        
        public int CorrectIndex
        {
            get => _correctIndex;
            set => _correctIndex = value;
        }

        public int CurrentIndex
        {
            get => _currentIndex;
            set => _currentIndex = value;
        }
    }

    /// <summary>
    /// Clickable swap item that reports clicks to the stage and sits under a container's anchor.
    /// </summary>
    public class MmgRestorePaintingSwapItem : PointerEventsHandler
    {
        [SerializeField] private Image _image;
        
        public event Action<MmgRestorePaintingSwapItem> OnMouseClick;
        
        public SwapItemInfo SwapItemInfo { get; set; }

        public override void OnPointerClick(PointerEventData eventData)
        {
            OnMouseClick?.Invoke(this);
        }

        public void SetPosition(Transform parentTransform)
        {
            transform.SetParent(parentTransform);
            // Zero local position and unit scale centre the item on the anchor and undo the scale
            // change SetParent makes to keep the item's world size.
            transform.localPosition = Vector2.zero;
            transform.localScale = Vector3.one;
        }

        public void SetItemState(bool state)
        {
            _image.raycastTarget = state;
        }

        /// <summary>
        /// Returns whether the item is in its correct container and, as a side effect, makes it
        /// unclickable when correct and clickable when not.
        /// </summary>
        public bool IsCurrentIndexCorrect()
        { 
            if (SwapItemInfo.CurrentIndex == SwapItemInfo.CorrectIndex)
            {
                SetItemState(false);
                return true;
            }
            
            SetItemState(true);
            return false;
        }
    }
}
