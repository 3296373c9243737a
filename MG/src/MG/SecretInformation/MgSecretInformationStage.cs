/*
 * Runs a puzzle in which items sit in slots and the player picks one up, rotates it and swaps it
 * around until every slot holds its target item at the right angle. State stores, per slot, the
 * index into _items of the item it holds, and UpdateState places each item on its slot with
 * rotation TargetRotation minus BaseRotation. A first slot click selects that slot and starts a
 * drag coroutine that keeps the item on the pointer. A click on another slot swaps items, and a
 * background click drops the item back into its own slot and checks for the win.
 */
using UnityEngine;
using UnityEngine.UI;
using MG.Base;
using DG.Tweening;
using System;
using System.Collections;
using System.Linq;
using UnityEngine.EventSystems;

namespace MG.SecretInformation
{
    public class MgSecretInformationStage : AMgStageController<MgSecretInformationStage.State>
    {
        [SerializeField] private Button _backgroundBtn;
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private MgSecretInformationItem[] _items;
        [SerializeField] private MgSecretInformationSlot[] _slots;

        [SerializeField] private Button _rotateBtn;
        [SerializeField] private float _deltaRotation;
        [SerializeField] private Transform _dragRoot;
        [SerializeField] private Transform _piecesRoot;

        [SerializeField] private AudioClip _itemUpSfx, _itemDownSfx;

        public class State : IMgStageState
        {
            public Slot[] Slots;

            public struct Slot
            {
                public int ItemIndex;
            }
        }

        private State.Slot[] _defaultSlotsState;

        private MgSecretInformationSlot _selected;
        private Coroutine _dragCoroutine;

        public override event Action<IMgStageState> OnStateUpdate;
        
        public override void Init()
        {
            // The default layout puts item i in slot i. GetDefaultState copies it with ToArray,
            // and Slot is a struct, so later changes to a state never touch this default.
            _defaultSlotsState = new State.Slot[_slots.Length];
            for (var i = 0; i < _slots.Length; i++)
            {
               _defaultSlotsState[i].ItemIndex = i;
            }
            
            _rotateBtn.onClick.AddListener(OnRotateBtnClick);
            _backgroundBtn.onClick.AddListener(OnBackgroundClick);
            foreach (var slot in _slots)
            {
                slot.OnMouseClick += OnSlotClick;
            }
        }
        
        public override IMgStageState GetDefaultState()
        {
            return new State { Slots = _defaultSlotsState.ToArray() };
        }

        public override void UpdateState(State state)
        {
            _state = state;
            for (var i = 0; i < _slots.Length; i++)
            {
                var slotState = _state.Slots[i];
                // Items and slots are matched by ItemIndex, so every index in a state must be
                // valid for _items.
                var item = _items[slotState.ItemIndex];
                var slot = _slots[i];
                item.transform.position = slot.transform.position;
                item.transform.localEulerAngles = new Vector3(
                    0f,
                    0f,
                    slot.TargetRotation - item.BaseRotation
                );
                slot.ItemInSlot = item;
            }
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            _canvasGroup.DOFade(isVisible ? 1 : 0, 0.5f).OnComplete(() =>
            {
                // The drag is cancelled only on fade-out, and only once that fade has finished.
                if(!isVisible) ForceCancelDrag();
                onComplete?.Invoke();
            });
        }
        
        public override bool CheckWin()
            => _slots.All(slot => slot.IsCorrectState);

        public override IEnumerator Skip(bool isChained)
        {
            if (!isChained)
            {
                // When not chained, the stage hides first and waits for the 0.5 s fade before the
                // layout jumps.
                SetVisibleForReset(false, null);
                yield return new WaitForSeconds(0.5f);
            }

            for (int i = 0; i < _state.Slots.Length; i++)
            {

                var slot = _slots[i];
                // Each slot gets the index of its target item. Placement and rotation then come
                // from UpdateState, and the stage fades back in.
                _state.Slots[i].ItemIndex = Array.IndexOf(_items, slot.TargetItem);
            }
            OnStateUpdate?.Invoke(_state);
            UpdateState(_state);
            
            SetVisibleForReset(true, null);
            yield return new WaitForSeconds(0.5f);

            if (CheckWin())
            {
                OnStageCompleted?.Invoke();
            }
        }

        private void OnRotateBtnClick()
        {
            LockController.Instance.Lock(this);
            // The turn is relative to the current local rotation, so a delta of 90 adds another 90
            // degrees on each press. The lock is held until the 0.25 s tween ends.
            var currentRotation = _selected.ItemInSlot.transform.localRotation;
            var deltaRotation = Quaternion.Euler(0f, 0f, _deltaRotation);
            var targetRotation = currentRotation * deltaRotation;

            _selected.ItemInSlot.transform.DORotateQuaternion(targetRotation, 0.25f).OnComplete(() => 
                LockController.Instance.UnLock(this));
        }

        private void OnSlotClick(MgSecretInformationSlot slot)
        {
            if (_selected == null)
            {
                // A slot whose item is already correct can't be picked up.
                if(slot.IsCorrectState) return;
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_itemUpSfx, false, 1f, 1f);
                _selected = slot;
                _dragCoroutine = StartCoroutine(DragDropHelpMethods.DragCoroutine(OnDragUpdate));
                // Parenting the item to _dragRoot lifts it out of _piecesRoot while it follows the
                // pointer.
                slot.ItemInSlot.transform.SetParent(_dragRoot);
                
                _rotateBtn.interactable = true;
                _backgroundBtn.interactable = true;
            }
            else
            {
                // While an item is held, a click on a slot does nothing unless the held item is
                // rotated correctly for that slot. A click on the selected slot itself then drops
                // the item.
                if(!slot.IsRotatedCorrectly(_selected.ItemInSlot))
                    return;

                if (_selected == slot)
                {
                    OnBackgroundClick();
                    return;
                }
                
                if(slot.IsCorrectState)
                    return;
                // The held item goes back under _piecesRoot and into the clicked slot, and that
                // slot's item is picked up. _selected stays the first slot, which now holds the
                // picked item, so the drag carries on with it.
                _selected.ItemInSlot.transform.SetParent(_piecesRoot);
                slot.ItemInSlot.transform.SetParent(_dragRoot);
                SwapTiles(_selected, slot);
            }
        }

        private void OnDragUpdate(DRAGTYPE obj)
        {
            // Pointer moves are ignored while the game is paused or nothing is held.
            if(_selected == null || TimeManager.Pause) return;
            
            _selected.ItemInSlot.transform.position = DragDropHelpMethods.GetPointerPosition();
        }

        private void SwapTiles(MgSecretInformationSlot slotA, MgSecretInformationSlot slotB)
        {
            var slotAIndex = Array.IndexOf(_slots, slotA);
            var slotBIndex = Array.IndexOf(_slots, slotB);
            
            var tempItem = slotA.ItemInSlot;
            slotA.ItemInSlot = slotB.ItemInSlot;
            slotB.ItemInSlot = tempItem;
            slotB.ItemInSlot.transform.position = slotB.transform.position;

            // The state entries are swapped to match the slots, so the published state matches the
            // new layout.
            var tempState = _state.Slots[slotAIndex];
            _state.Slots[slotAIndex] = _state.Slots[slotBIndex];
            _state.Slots[slotBIndex] = tempState;
            
            OnStateUpdate?.Invoke(_state);
            
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_itemDownSfx, false, 1f, 1f);
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_itemUpSfx, false, 1f, 1f);
        }

        private void ForceCancelDrag()
        {
            if(_dragCoroutine != null) StopCoroutine(_dragCoroutine);
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_itemDownSfx, false, 1f, 1f);
            
            _selected = null;
            _rotateBtn.interactable = false;
            _backgroundBtn.interactable = false;
        }

        private void OnBackgroundClick()
        {
            if (_selected != null)
            {
                // A held item can only be dropped once it is rotated correctly for its own slot.
                // Otherwise the click does nothing and the drag continues.
                if(!_selected.IsRotatedCorrectly(_selected.ItemInSlot))
                    return;
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_itemDownSfx, false, 1f, 1f);
                _selected.ItemInSlot.transform.position = _selected.transform.position;
                _selected.ItemInSlot.transform.SetParent(_piecesRoot);
                _selected.UpdateCorrectState();
                _selected = null;
            }
            
            // The drag coroutine is stopped even when nothing was selected, for example on a
            // background click with no item held.
            if(_dragCoroutine != null) StopCoroutine(_dragCoroutine);
                
            _rotateBtn.interactable = false;
            _backgroundBtn.interactable = false;

            // Drops are the only normal move that checks for a win, because only a dropped item
            // gets its correct state updated.
            if (CheckWin())
            {
                OnStageCompleted?.Invoke();
            }
        }

        public override event Action OnStageCompleted;
        public override event Action OnStageFailed = () => { };
    }
}
