/*
 * Runs a tile-swapping puzzle in which each slot holds one item, and the state records, per slot,
 * which item index sits there. Clicking a slot that is not yet correct selects it. Clicking a
 * second such slot animates a swap of the two items and their rotations, then swaps the two state
 * entries, raises OnStateUpdate and checks whether all slots are correct. UpdateState places items
 * directly from state without animation, and Skip writes the solution into state and applies it.
 */
using System;
using System.Collections;
using DG.Tweening;
using MG.Base;
using MG.SecretInformation;
using UnityEngine;
using System.Linq;
using Utilities;
using Random = UnityEngine.Random;

namespace MG.MgInCatalogueStage
{
    public class MgInCatalogueStage : AMgStageController<MgSecretInformationStage.State>
    {
        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageFailed = () => { };
        public override event Action OnStageCompleted;

        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private MgSecretInformationItem[] _items;
        [SerializeField] private MgSecretInformationSlot[] _slots;
        [SerializeField] private AudioClip _selectFirstSfx;
        [SerializeField] private AudioClip _selectSecondSfx;

        [SerializeField] private Transform _swapRoot;
        [SerializeField] private Transform _piecesRoot;

        private MgSecretInformationStage.State.Slot[] _defaultSlotsState;

        private MgSecretInformationSlot _selected;

        public override void Init()
        {
            // The default state maps slot i to item i.
            _defaultSlotsState = new MgSecretInformationStage.State.Slot[_slots.Length];
            for (int i = 0; i < _slots.Length; i++)
            {
                _defaultSlotsState[i].ItemIndex = i;
            }
            foreach (var slot in _slots)
            {
                slot.OnMouseClick += OnSlotClick;
            }
        }

        public override IMgStageState GetDefaultState()
        {
            // ToArray gives each default state its own array, so reordering slots in a state
            // leaves the stored default array in order.
            return new MgSecretInformationStage.State
            {
                Slots = _defaultSlotsState.ToArray()
            };
        }

        public override void UpdateState(MgSecretInformationStage.State state)
        {
            _state = state;

            for (int i = 0; i < _slots.Length; i++)
            {
                var slotState = _state.Slots[i];
                var item = _items[slotState.ItemIndex];
                var slot = _slots[i];
                item.transform.position = slot.transform.position;
                // The item's rotation is offset by its base rotation so it ends at the slot's
                // target angle; for example, a target of 90 and a base of 30 give a local Z of 60.
                item.transform.localEulerAngles = new Vector3(0, 0, slot.TargetRotation - item.BaseRotation);
                slot.ItemInSlot = item;
            }
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete = null)
        {
            _canvasGroup.DOFade(isVisible ? 1 : 0, 0.5f).OnComplete(() => onComplete?.Invoke());
        }

        public override bool CheckWin()
        {
            return _slots.All(slot => slot.IsCorrectState);
        }

        public override IEnumerator Skip(bool isChained)
        {
            // When chained, the fade-out is skipped and the solution is applied straight away.
            if (!isChained)
            {
                SetVisibleForReset(false);
                yield return new WaitForSeconds(0.5f);
            }

            for (int i = 0; i < _state.Slots.Length; i++)
            {
                var targetItem = _slots[i].TargetItem;
                // Each slot gets the index of its target item, which is the solved layout.
                _state.Slots[i].ItemIndex = Array.IndexOf(_items, targetItem);
            }

            OnStateUpdate?.Invoke(_state);
            UpdateState(_state);
            SetVisibleForReset(true);

            yield return new WaitForSeconds(0.5f);

            if (CheckWin())
            {
                OnStageCompleted?.Invoke();
            }
        }

        private void OnSlotClick(MgSecretInformationSlot slot)
        {
            if (_selected == null)
            {
                // Slots that are already correct cannot be chosen, either first or second.
                if (slot.IsCorrectState)
                {
                    return;
                }
                AudioSystem.Instance.PlayEffectSound(_selectFirstSfx);
                _selected = slot;
                slot.SetSelected(true);
            }
            else
            {
                if (slot.IsCorrectState)
                {
                    return;
                }

                // Clicking the selected slot again deselects it and refreshes its correct flag.
                if (_selected == slot)
                {
                    _selected.SetSelected(false, true);
                    _selected.UpdateCorrectState();
                    _selected = null;
                    return;
                }

                AudioSystem.Instance.PlayEffectSound(_selectSecondSfx);
                SwapTiles(_selected, slot);
            }
        }

        protected virtual void SwapTiles(MgSecretInformationSlot slotA,
            MgSecretInformationSlot slotB)
        {
            // Input is locked for the whole animation and released in OnComplete.
            LockController.Instance.Lock(this);
            // Indices are found before the animation, since ItemInSlot changes only at the end.
            int slotAIndex = Array.IndexOf(_slots, slotA);
            int slotBIndex = Array.IndexOf(_slots, slotB);
            // Both items move under a shared root while they travel, then go back under the pieces
            // root.
            slotA.ItemInSlot.transform.SetParent(_swapRoot);
            slotB.ItemInSlot.transform.SetParent(_swapRoot);

            var seq = CommonAnimations.GetSwapItemsSequence(slotA.ItemInSlot.transform, slotB.ItemInSlot.transform, 0.5f);

            var duration = seq.Duration();
            // Each item turns to the other slot's target angle minus its own base rotation, over
            // the full swap duration.
            seq.Insert(0f, slotA.ItemInSlot.transform
                .DORotateQuaternion(Quaternion.Euler(0, 0, slotB.TargetRotation - slotA.ItemInSlot.BaseRotation), duration));
            seq.Insert(0f, slotB.ItemInSlot.transform
                .DORotateQuaternion(Quaternion.Euler(0, 0, slotA.TargetRotation - slotB.ItemInSlot.BaseRotation), duration));
            seq.OnComplete(() =>
            {
                // State entries and slot items are swapped only after the animation finishes, so
                // the stored state changes together with the settled layout.
                var tmp = _state.Slots[slotAIndex];
                _state.Slots[slotAIndex] = _state.Slots[slotBIndex];
                _state.Slots[slotBIndex] = tmp;
                OnStateUpdate?.Invoke(_state);

                var tmpSlot = slotA.ItemInSlot;
                slotA.ItemInSlot = slotB.ItemInSlot;
                slotB.ItemInSlot = tmpSlot;
                slotA.ItemInSlot.transform.SetParent(_piecesRoot);
                slotB.ItemInSlot.transform.SetParent(_piecesRoot);
                // When called from OnSlotClick, _selected is the first slot clicked, which is
                // slotA here.
                _selected.SetSelected(false, true);
                _selected = null;
                LockController.Instance.UnLock(this);

                if (CheckWin())
                {
                    OnStageCompleted?.Invoke();
                }
            });
            seq.Play();
        }
    }
}
