/*
 * A multi-turn drag-and-drop puzzle in which each turn shows a group of draggable items and drop
 * slots. A DropSlot pairs one slot with the one item that belongs there. A DragDropHandler,
 * rebuilt on each load, moves the current turn's unplaced items and reports drops to
 * OnItemSnapped. A wrong drop flashes the item, sends it back and runs the wrong-drop steps, while
 * a right one fixes the item in place and saves it. When the turn's placed items match its slot
 * count, the turn index advances, the group fades out and the turn's steps run. Then the next turn
 * fades in, or after the last turn the win object is shown.
 */
using DG.Tweening;
using Interactives;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utilities;

namespace InteractivesLibrary.InteractiveDialogueDragDrop.Scripts
{
    /// <summary>
    /// Per-item saved data: the start position used when the item is handed to the drag handler,
    /// the position where it was last placed, and whether it already sits in its own slot.
    /// </summary>
    [Serializable]
    public class ItemInfo
    {
        public ItemPosition StartPosition;
        public ItemPosition CurrentPosition;
        public bool IsCorrect;

    }

    [Serializable]
    public class ItemPosition
    {
        public float XPos;
        public float YPos;

    }

    public class InteractiveDialogueDragDropItem : MonoBehaviour
    {
        /// <summary>
        /// Replaced from the saved state in LoadItemPositions, so the item and the state share one
        /// instance and changes made here reach the state.
        /// </summary>
        public ItemInfo ItemInfo;
        [SerializeField]
        private Image _incorrectLight;
        [SerializeField]
        private Image _highLight;
        [SerializeField]
        private RectTransform _itemRect;
        [SerializeField]
        private RectTransform _targetRect;
        [SerializeField]
        private PointerEnterHandler _pointerEnter;

        public RectTransform ItemRect => _itemRect;
        public RectTransform TargetRect => _targetRect;
        public void SetPointerEnabled(bool isEnabled)
        {
            _pointerEnter.enabled = isEnabled;
        }
        public void SetCorrectState(bool isCorrect)
        {
            ItemInfo.IsCorrect = isCorrect;
        }

        public void SetHighLightVisible(bool isVisible)
        {
            _highLight.gameObject.SetActive(isVisible);
            // A fade with zero duration sets the alpha at once.
            _highLight.DOFade(isVisible ? 1 : 0,0);
        }
        /// <summary>
        /// Items already placed correctly start non-interactive and highlighted.
        /// </summary>
        public void Init()
        {
            if (ItemInfo.IsCorrect)
            {
                SetPointerEnabled(false);
                SetHighLightVisible(true);
            }
        }
        public void SetIncorrectEffect(bool isVisible, Action onComplete)
        {
            // Fades in over 0.2 s or out over 0.5 s, then calls onComplete, which must not be
            // null.
            _incorrectLight.DOFade(isVisible ? 1 : 0, isVisible ? .2f : .5f).OnComplete(onComplete.Invoke);
        }
    }

    [Serializable]
    public class TurnWithSteps
    {
        [SerializeField]
        private InteractiveDialogueDragDropItem[] _items;
        [SerializeField]
        private DropSlot[] _slots;
        [SerializeField]
        private CanvasGroup _itemsGroup;
        /// <summary>
        /// Run once this turn is completed, before the next turn appears or the win.
        /// </summary>
        [SerializeField]
        private List<ActionStep> _actionSteps;
        public InteractiveDialogueDragDropItem[] GetItems => _items;
        public DropSlot[] GetSlots => _slots;
        public CanvasGroup GetItemsGroup => _itemsGroup;
        public List<ActionStep> GetActionSteps => _actionSteps;
    }

    public class InteractiveDialogueDragDropWithSteps : InteractiveWithState<InteractiveDialogueDragDropWithSteps.State>, IPointerDownHandler
    {
        [SerializeField]
        private TurnWithSteps[] _turns;
        [SerializeField]
        private AudioClip _beginDragSFX;
        [SerializeField]
        private AudioClip _endDragSFX;
        /// <summary>
        /// Run each time an item is dropped onto a slot that is not its own.
        /// </summary>
        [SerializeField]
        private List<ActionStep> _wrongDragSteps;

        private DragDropHandler<InteractiveDialogueDragDropItem> _dragDropHandler;

        private const float TWEEN_TIME = .25f;

        public class State
        {
            /// <summary>
            /// Index into _turns; it equals _turns.Length once every turn is done.
            /// </summary>
            public int CurrentTurn;
            /// <summary>
            /// Matched by index to the current turn's items in LoadItemPositions; the default state
            /// lists every turn's items with turn 0 first, and each save replaces it with the
            /// current turn's items only.
            /// </summary>
            public List<ItemInfo> ItemInfos;
        }

        public override List<GameObject> GetHintObject()
        {
            // Hint: the first slot of the current turn whose paired item is not yet placed,
            // returned with that item; null when all are placed.
            DropSlot dropSlot = Array.Find(_turns[_state.CurrentTurn].GetSlots, slot => !slot.Item.ItemInfo.IsCorrect);
            if (dropSlot != null)
            {
                List<GameObject> objList = new List<GameObject>();
                objList.Add(dropSlot.Slot.gameObject);
                objList.Add(dropSlot.Item.gameObject);
                return objList;
            }
            return null;
        }

        protected override State GetDefaultState()
        {
            State state = new State();
            state.ItemInfos = new List<ItemInfo>();

            foreach (var turn in _turns)
            {
                foreach (var item in turn.GetItems)
                {
                    // Start and current positions both begin as the item's local position in the
                    // scene.
                    var pos = item.transform.localPosition;
                    state.ItemInfos.Add(new ItemInfo
                    {
                        StartPosition = new ItemPosition
                        {
                            XPos = pos.x,
                            YPos = pos.y
                        },
                        CurrentPosition = new ItemPosition
                        {
                            XPos = pos.x,
                            YPos = pos.y
                        }
                    });
                }
            }

            return state;
        }

        protected override void LoadState()
        {
            // A finished puzzle sets nothing up and leaves the handler null, which OnDisable
            // checks for.
            if (CheckWin())
                return;

            LoadItemPositions();

            // Init creates the handler, so it must run before the event subscriptions below.
            Init();

            _dragDropHandler.OnItemSnappedToSlot += OnItemSnapped;
            _dragDropHandler.OnDragBegin += OnDragBegin;
            _dragDropHandler.OnDragEnd += OnDragEnd;

            _dragDropHandler.Clear();
            foreach (var item in _turns[_state.CurrentTurn].GetItems)
            {
                // Placed items stay fixed; only the others are handed to the handler, each with
                // its saved start position.
                if (!item.ItemInfo.IsCorrect)
                    _dragDropHandler.AddItem(item, item.ItemRect, item.TargetRect, new Vector2(item.ItemInfo.StartPosition.XPos, item.ItemInfo.StartPosition.YPos),true);
            }

            _turns[_state.CurrentTurn].GetItemsGroup.gameObject.SetActive(true);
            _turns[_state.CurrentTurn].GetItemsGroup.DOFade(1,TWEEN_TIME);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            if (_dragDropHandler == null)
                return;
            _dragDropHandler.OnItemSnappedToSlot -= OnItemSnapped;
            _dragDropHandler.OnDragBegin -= OnDragBegin;
            _dragDropHandler.OnDragEnd -= OnDragEnd;
        }

        private void Init()
        {
            foreach (var turn in _turns)
            {
                // Every turn's group is hidden at alpha 0; LoadState then shows only the current
                // one.
                turn.GetItemsGroup.alpha = 0;
                turn.GetItemsGroup.gameObject.SetActive(false);
            }
            _dragDropHandler = new DragDropHandler<InteractiveDialogueDragDropItem>(false);
            foreach (var turn in _turns)
            {
                foreach (var item in turn.GetItems)
                {
                    item.Init();
                }
            }
        }

        private void OnDragEnd()
        {
            if (_endDragSFX != null)
            {
                AudioSystem.Instance.PlayEffectSound(_endDragSFX);
            }
            // Once a drag ends, pointer-enter handling is restored on every item of the turn.
            foreach (var item in _turns[_state.CurrentTurn].GetItems)
            {
                item.SetPointerEnabled(true);
            }
        }

        private void OnDragBegin()
        {
            if (_beginDragSFX != null)
            {
                AudioSystem.Instance.PlayEffectSound(_beginDragSFX);
            }
            // During a drag, every unplaced item of the turn loses pointer-enter handling and its
            // highlight.
            foreach (var item in _turns[_state.CurrentTurn].GetItems)
            {
                if (!item.ItemInfo.IsCorrect)
                {
                    item.SetPointerEnabled(false);    
                    item.SetHighLightVisible(false);
                }
            }
        }

        private void OnItemSnapped(RectTransform slot, InteractiveDialogueDragDropItem item)
        {
            DropSlot currentSlot = null;
            // A drop is right only if some slot of this turn pairs this exact slot with this exact
            // item.
            foreach (var sl in _turns[_state.CurrentTurn].GetSlots)
            {
                if (sl.Slot == slot && sl.Item == item)
                {
                    currentSlot = sl;
                    break;
                }
            }

            if (currentSlot == null)
            {
                // Input stays locked through the whole wrong-drop sequence: flash in, return the
                // item, run the wrong-drop steps, flash out, and only then unlock.
                LockController.Instance.Lock(this);

                item.SetIncorrectEffect(true, () =>
                {
                    _dragDropHandler.SnapItemToOriginalPosition(item, TWEEN_TIME);

                    Executor.Execute(_wrongDragSteps, gameObject, null);

                    item.SetIncorrectEffect(false, () =>
                    {
                        LockController.Instance.UnLock(this);
                    });
                });
                return;
            }
            // A placed item keeps its slot's world position; loading puts it back as such.
            item.ItemInfo.CurrentPosition.XPos = slot.transform.position.x;
            item.ItemInfo.CurrentPosition.YPos = slot.transform.position.y;
            // Marked correct before saving so the stored info records the placement.
            item.SetCorrectState(true);
            SaveItemPositions();

            item.SetPointerEnabled(false);
            item.SetHighLightVisible(true);

            // Every item that targets this slot stops being draggable, so a filled slot takes
            // nothing else.
            foreach (var other in _turns[_state.CurrentTurn].GetItems)
            {
                if (other.TargetRect == currentSlot.Slot)
                {
                    other.SetPointerEnabled(false);
                    _dragDropHandler.SetDraggable(other, false);
                }
            }

            CheckSnappedItemsCount();
        }

        private void CheckSnappedItemsCount()
        {
            // The turn is complete only when the count of placed items equals its slot count, for
            // example 3 of 3; otherwise nothing happens.
            if (Array.FindAll(_turns[_state.CurrentTurn].GetItems, x => x.ItemInfo.IsCorrect == true).Length != _turns[_state.CurrentTurn].GetSlots.Length)
                return;

            TurnWithSteps turnWithSteps = _turns[_state.CurrentTurn];
            // The index advances before saving. After the last turn only SaveState runs, since
            // SaveItemPositions would read _turns one past its end; otherwise the next turn's
            // items are saved.
            _state.CurrentTurn++;

            if (CheckWin())
                SaveState();
            else
                SaveItemPositions();

            // This lock is held through the fade-out, the turn's steps and either the next turn's
            // fade-in or the moment before Win.
            LockController.Instance.Lock(this);

            if (CheckWin())
            {
                turnWithSteps.GetItemsGroup.DOFade(0, TWEEN_TIME).OnComplete(() =>
                {
                    turnWithSteps.GetItemsGroup.gameObject.SetActive(false);
                    _dragDropHandler.Clear();

                    Executor.Execute(turnWithSteps.GetActionSteps, gameObject, () =>
                    {
                        LockController.Instance.UnLock(this);
                        Win();
                    });
                });
            }
            else
            {
                turnWithSteps.GetItemsGroup.DOFade(0, TWEEN_TIME).OnComplete(() =>
                {
                    turnWithSteps.GetItemsGroup.gameObject.SetActive(false);
                    _dragDropHandler.Clear();

                    Executor.Execute(turnWithSteps.GetActionSteps, gameObject, () =>
                    {
                        // Every item of the new turn is handed to the handler, with its start
                        // position.
                        foreach (var item in _turns[_state.CurrentTurn].GetItems)
                        {
                            _dragDropHandler.AddItem(item, item.ItemRect, item.TargetRect, new Vector2(item.ItemInfo.StartPosition.XPos, item.ItemInfo.StartPosition.YPos), true);
                        }

                        _turns[_state.CurrentTurn].GetItemsGroup.gameObject.SetActive(true);
                        _turns[_state.CurrentTurn].GetItemsGroup.DOFade(1, TWEEN_TIME).OnComplete(() =>
                        {
                            LockController.Instance.UnLock(this);
                        });
                    });
                });
            }
        }

        protected override bool CheckWin()
        {
            // True once the turn index has moved past the last turn.
            return _state.CurrentTurn == _turns.Length;
        }

        protected override void Win()
        {
            _winAction.SetActive(true);
        }

        void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
        {
            // Pointer presses on this object are forwarded to the drag handler.
            _dragDropHandler.OnPointerDown(eventData);
        }

        private void SaveItemPositions()
        {
            // The list is replaced, not appended to, so after this it holds exactly the current
            // turn's items.
            _state.ItemInfos.Clear();
            foreach (var item in _turns[_state.CurrentTurn].GetItems)
            {
                _state.ItemInfos.Add(item.ItemInfo);
            }
            SaveState();
        }

        private void LoadItemPositions()
        {
            var currentTurn = _turns[_state.CurrentTurn];

            for (int i = 0; i < currentTurn.GetItems.Length; i++)
            {
                var item = currentTurn.GetItems[i];

                item.ItemInfo = _state.ItemInfos[i];

                var position = new Vector3(item.ItemInfo.CurrentPosition.XPos, item.ItemInfo.CurrentPosition.YPos);
                // Placed items are restored by world position, the rest by local position,
                // matching how each was stored.
                if (item.ItemInfo.IsCorrect)
                    item.transform.position = position;
                else
                    item.transform.localPosition = position;
            }
        }
    }
}
