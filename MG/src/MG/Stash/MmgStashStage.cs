/*
 * Runs the stash puzzle. Items sit in slots; the player clicks two slots to swap their items and
 * uses each slot's button to rotate its item. The stage is won when every slot holds its target
 * item at its target angle. State stores, per slot, an index into _items and a Z rotation.
 * UpdateState rebuilds the scene from it, and every swap or rotation writes back and raises
 * OnStateUpdate. Init must run before GetDefaultState, since the default layout, item i in slot i
 * at its authored angle, is captured there.
 */
using System;
using System.Collections;
using System.Linq;
using DG.Tweening;
using MG.Base;
using UnityEngine;
using Utilities;

namespace MG.Stash
{
	public class MmgStashStage : AMgStageController<MmgStashStage.State>
	{
		#region Constants
		private const float TILES_SWAP_DURATION = 0.5f;
		#endregion

		#region Editor fields
		[SerializeField] private CanvasGroup _canvasGroup;
		[SerializeField] private Transform[] _items;
		[SerializeField] private MmgStashSlot[] _slots;
		[SerializeField] private AudioClip _itemClickSfx;
		[SerializeField] private AudioClip _swapSfx;
		#endregion

		#region Private fields
		/// <summary>
		/// The slot awaiting a partner click, or null when none is selected.
		/// </summary>
		private MmgStashSlot _firstSelected;
		private State.Slot[] _defaultSlotsState;
		#endregion

		#region Events
		public override event Action<IMgStageState> OnStateUpdate;
		public override event Action OnStageCompleted;
		public override event Action OnStageFailed = delegate {};
		#endregion

		#region Stage controller implementation
		public override void Init()
		{
			_defaultSlotsState = new State.Slot[_slots.Length];

			for (int i = 0; i < _slots.Length; i++)
			{
				// Slot is a struct, so indexing the array edits each element in place.
				_defaultSlotsState[i].ItemIndex = i;
				_defaultSlotsState[i].Rotation = _items[i].transform.localEulerAngles.z % 360;
			}

			foreach (MmgStashSlot slot in _slots)
			{
				slot.OnMouseClick += OnSlotClick;
				slot.OnUpdateRotation += OnUpdateSlotRotation;
			}
		}

		public override IMgStageState GetDefaultState()
		{
			// ToArray gives the state its own array of copied structs, so later edits do not
			// change the stored default.
			return new State
			{
				Slots = _defaultSlotsState.ToArray()
			};
		}

		public override void UpdateState(State state)
		{
			_state = state;
			// Drops any pending selection, since the slots are rebuilt below.
			_firstSelected = null;

			for (int i = 0; i < _slots.Length; i++)
			{
				State.Slot stateSlot = _state.Slots[i];
				// ItemIndex chooses which item goes in slot i; for example, Slots[0].ItemIndex 2
				// puts _items[2] into slot 0.
				Transform item = _items[stateSlot.ItemIndex];
				MmgStashSlot slot = _slots[i];

				slot.SetSelected(false);
				slot.ItemInSlot = item;
				item.localPosition = Vector3.zero;
				item.localEulerAngles = new Vector3(0, 0, stateSlot.Rotation);
			}
		}

		public override void SetVisibleForReset(bool isVisible, Action onComplete)
		{
			_canvasGroup
				.DOFade(isVisible ? 1 : 0, 0.5f)
				.OnComplete(() =>
				{
					onComplete?.Invoke();
				});
		}

		public override bool CheckWin()
		{
			return _slots.All(slot => slot.IsCorrectState);
		}

		public override IEnumerator Skip(bool isChained)
		{
			// An unchained skip fades out first; a chained skip changes the state without fading
			// out.
			if (!isChained)
			{
				SetVisibleForReset(false, null);
				yield return new WaitForSeconds(0.5f);
			}

			for (int i = 0; i < _state.Slots.Length; i++)
			{
				MmgStashSlot slot = _slots[i];
				// Each slot receives the index of its target item and its target rotation, which
				// makes CheckWin true once the state is applied.
				_state.Slots[i].ItemIndex = Array.IndexOf(_items, slot.TargetItem);
				_state.Slots[i].Rotation = slot.TargetRotation;
			}

			OnStateUpdate?.Invoke(_state);
			// Listeners receive the solved state before the scene is rebuilt from it.
			UpdateState(_state);

			SetVisibleForReset(true, null);
			yield return new WaitForSeconds(0.5f);

			if (CheckWin())
			{
				OnStageCompleted?.Invoke();
			}
		}
		#endregion

		private void OnSlotClick(MmgStashSlot slot)
		{
			// The first click selects a slot, a second click on the same slot deselects it, and a
			// click on a different slot swaps the two.
			if (_firstSelected == null)
			{
				if (_itemClickSfx != null)
				{
					StaticInstance<AudioSystem>.Instance.PlayEffectSound(_itemClickSfx);
				}

				_firstSelected = slot;
				_firstSelected.SetSelected(true);
				return;
			}

			_firstSelected.SetSelected(false);

			if (_firstSelected == slot)
			{
				_firstSelected = null;
				return;
			}

			SwapTiles(_firstSelected, slot, () =>
			{
				if (CheckWin())
				{
					OnStageCompleted?.Invoke();
				}
			});

			// Cleared at once, while the swap animation is still running.
			_firstSelected = null;
		}

		private void OnUpdateSlotRotation(MmgStashSlot slot, float value)
		{
			// The rotation is stored under the slot's array position, the same index that
			// UpdateState reads.
			int slotIndex = Array.IndexOf(_slots, slot);
			_state.Slots[slotIndex].Rotation = value;
			OnStateUpdate?.Invoke(_state);

			if (CheckWin())
			{
				OnStageCompleted?.Invoke();
			}
		}

		private void SwapTiles(MmgStashSlot slotA, MmgStashSlot slotB, Action onComplete)
		{
			StaticInstance<AudioSystem>.Instance.PlayEffectSound(_swapSfx);

			LockController.Instance.Lock(this);

			int slotAIndex = Array.IndexOf(_slots, slotA);
			int slotBIndex = Array.IndexOf(_slots, slotB);

			// Going through the ItemInSlot setter reparents each item to its new slot, and the
			// sequence then animates both items into place.
			Transform tempTile = slotA.ItemInSlot;
			slotA.ItemInSlot = slotB.ItemInSlot;
			slotB.ItemInSlot = tempTile;

			Sequence seq = CommonAnimations.GetSwapItemsSequence(slotA.ItemInSlot.transform, slotB.ItemInSlot.transform, TILES_SWAP_DURATION);
			seq
				.OnComplete(() =>
				{
					// State entries are swapped only when the animation completes; the lock held
					// until then keeps them in step with the swapped ItemInSlot references.
					var slotState = _state.Slots[slotAIndex];
					_state.Slots[slotAIndex] = _state.Slots[slotBIndex];
					_state.Slots[slotBIndex] = slotState;
					OnStateUpdate?.Invoke(_state);

					onComplete?.Invoke();

					LockController.Instance.UnLock(this);
				});
			seq.Play();
		}

		#region State
		[Serializable]
		public class State : IMgStageState
		{
			public Slot[] Slots;

			public struct Slot
			{
				public int ItemIndex;
				public float Rotation;
			}
		}
		#endregion
	}
}
