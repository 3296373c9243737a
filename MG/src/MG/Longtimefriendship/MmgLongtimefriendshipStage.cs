/*
 * Implements a matching puzzle in which items are swapped between cells until each sits in its
 * target cell. State stores, for each item index, the index of the cell it occupies. The lookup
 * helpers translate between items, cells and those indices, and also tell whether an item or cell
 * holds its right partner. Clicking one item selects it, and clicking a second swaps their cells;
 * items animate first, then cells, and the win check runs when both timers end. Init must hand the
 * stage to every item and cell before they are used.
 */
using System;
using System.Collections;
using MG.Base;
using UnityEngine;

namespace MG.Longtimefriendship
{

public class MmgLongtimefriendshipStage : AMgStageController<MmgLongtimefriendshipStage.State>
{
	public class State : IMgStageState
	{
		/// <summary>
		/// The index is the item's position in _items; the value is the index in _cells of the cell
		/// holding it.
		/// </summary>
		public int[] LongtimefriendshipState;
	}

	/// <summary>
	/// With these defaults, item 0 starts in cell 3 and item 3 in cell 0. The win state puts each
	/// item in the cell with its own index.
	/// </summary>
	[SerializeField] private int[] _startState = { 3, 1, 2, 0 };
	[SerializeField] private int[] _winState = { 0, 1, 2, 3 };
	[SerializeField] private MmgLongtimefriendshipItem[] _items;
	[SerializeField] private MmgLongtimefriendshipCell[] _cells;

	private MmgLongtimefriendshipItem _currentSelectedItem;

	public override event Action<IMgStageState> OnStateUpdate;
	public override event Action OnStageCompleted;
	public override event Action OnStageFailed = () => { };

	public override void BeginStage(Action onComplete)
	{
		_currentSelectedItem = null;
		for (int j = 0; j < _items.Length; j++)
		{
			_items[j].SetSelectionLight(false);
		}
		// Items are placed without animation before the base stage begins. Cells animate under a
		// lock only after onComplete has been called.
		UpdateItems(false);
		base.BeginStage(() =>
		{
			onComplete?.Invoke();
			LockController.Instance.Lock(this);
			UpdateCells(true, () =>
			{
				LockController.Instance.UnLock(this);
			});
		});
	}

	public override bool CheckWin()
	{
		bool result = true;

		for (int i = 0; i < _state.LongtimefriendshipState.Length; i++)
		{
			if (_state.LongtimefriendshipState[i] != _winState[i])
			{
				result = false;
				break;
			}
		}
		return result;
	}

	public void Win()
	{
		LockController.Instance.Lock(this);
		// The lock holds for half a second before OnStageCompleted is raised.
		ProgramAnimationsManager.StartTimer(0.5f, () =>
		{
			LockController.Instance.UnLock(this);
			OnStageCompleted?.Invoke();
		});
	}

	public override IMgStageState GetDefaultState()
	{
		State state = new State();
		state.LongtimefriendshipState = new int[_startState.Length];
		for (int i = 0; i < state.LongtimefriendshipState.Length; i++)
		{
			state.LongtimefriendshipState[i] = _startState[i];
		}
		return state;
	}

	public override void Init()
	{
		for (int i = 0; i < _items.Length; i++)
		{
			_items[i].Init(this);
		}

		for (int j = 0; j < _cells.Length; j++)
		{
			_cells[j].Init(this);
		}
	}

	public override void SetVisibleForReset(bool isVisible, Action onComplete)
	{
		if (isVisible == false)
		{
			onComplete?.Invoke();
			return;
		}
		_currentSelectedItem = null;
		for (int j = 0; j < _items.Length; j++)
		{
			_items[j].SetSelectionLight(false, true);
		}
		UpdateItems(true, () =>
		{
			UpdateCells(true, () =>
			{
				onComplete?.Invoke();
			});
		});
	}

	public override IEnumerator Skip(bool isChained)
	{
		// Copies the target layout and reports it, then clears any selection and animates items
		// and then cells into place.
		for (int i = 0; i < _state.LongtimefriendshipState.Length; i++)
		{
			_state.LongtimefriendshipState[i] = _winState[i];
		}
		OnStateUpdate?.Invoke(_state);
		LockController.Instance.Lock(this);
		_currentSelectedItem = null;
		for (int j = 0; j < _items.Length; j++)
		{
			_items[j].SetSelectionLight(false, true);
		}
		UpdateItems(true, () =>
		{
			UpdateCells(true, () =>
			{
				LockController.Instance.UnLock(this);
				if (CheckWin())
				{
					Win();
				}
			});
		});
		// Returns after one frame; the animations and Win run later from the timer callbacks.
		yield return null;
	}

	public override void UpdateState(State state)
	{
		_state = state;
	}

	public void OnClickItem(MmgLongtimefriendshipItem item)
	{
		// A first click selects the item, and clicking the same item again deselects it.
		if (_currentSelectedItem == null)
		{
			_currentSelectedItem = item;
			LockController.Instance.Lock(this);
			item.SetSelectionLight(true, true, () =>
			{
				LockController.Instance.UnLock(this);
			});
			return;
		}
		if (_currentSelectedItem == item)
		{
			_currentSelectedItem = null;
			LockController.Instance.Lock(this);
			item.SetSelectionLight(false, true, () =>
			{
				LockController.Instance.UnLock(this);
			});
			return;
		}

		// A second, different item swaps cells with the selected one. With state {3,1,2,0},
		// selecting item 0 then item 3 gives cell1 = cell 3 and cell2 = cell 0. Item 0 moves to
		// cell 0 and item 3 to cell 3, yielding {0,1,2,3}, the default win.
		LockController.Instance.Lock(this);
		item.SetSelectionLight(true, true, () =>
		{
			MmgLongtimefriendshipCell cell1 = GetCellForItem(_currentSelectedItem);
			MmgLongtimefriendshipCell cell2 = GetCellForItem(item);
			SetItemInCell(_currentSelectedItem, cell2);
			SetItemInCell(item, cell1);
			OnStateUpdate?.Invoke(_state);
			_currentSelectedItem.UpdateState(true);
			item.UpdateState(true);
			_currentSelectedItem.SetSelectionLight(false, true);
			item.SetSelectionLight(false, true);
			LockController.Instance.Lock(this);
			// Cells refresh only after the item animation time. The selection is cleared and the
			// win checked after the cell animation time.
			ProgramAnimationsManager.StartTimer(MmgLongtimefriendshipItem.ANIMATION_TIME, () =>
			{
				cell1.UpdateState(true);
				cell2.UpdateState(true);
				ProgramAnimationsManager.StartTimer(MmgLongtimefriendshipCell.ANIMATION_TIME, () =>
				{
					LockController.Instance.UnLock(this);
					_currentSelectedItem = null;
					if (CheckWin())
					{
						Win();
					}
				});
			});
		});
	}

	public int GetIDForItem(MmgLongtimefriendshipItem item)
	{
		int result = -1;
		for (int i = 0; i < _items.Length; i++)
		{
			if (_items[i] == item)
			{
				result = i;
				break;
			}
		}
		return result;
	}

	public int GetIDForCell(MmgLongtimefriendshipCell cell)
	{
		int result = -1;
		for (int i = 0; i < _cells.Length; i++)
		{
			if (_cells[i] == cell)
			{
				result = i;
				break;
			}
		}
		return result;
	}

	public MmgLongtimefriendshipItem GetItemForCell(MmgLongtimefriendshipCell cell)
	{
		int cellId = GetIDForCell(cell);
		MmgLongtimefriendshipItem result = null;
		// Scans every item without stopping, so it returns the last item recorded in that cell, or
		// null if there is none.
		for (int i = 0; i < _items.Length; i++)
		{
			if (_state.LongtimefriendshipState[i] == cellId)
			{
				result = _items[i];
			}
		}
		return result;
	}

	public MmgLongtimefriendshipCell GetCellForItem(MmgLongtimefriendshipItem item)
	{
		int itemId = GetIDForItem(item);
		return _cells[_state.LongtimefriendshipState[itemId]];
	}

	public bool IsCellWithCorrectItem(MmgLongtimefriendshipCell cell)
	{
		MmgLongtimefriendshipItem item = GetItemForCell(cell);

		return IsItemWithCorrectCell(item);
	}

	public bool IsItemWithCorrectCell(MmgLongtimefriendshipItem item)
	{
		int itemId = GetIDForItem(item);

		// An item is correct when its recorded cell equals its target cell in _winState.
		return _state.LongtimefriendshipState[itemId] == _winState[itemId];
	}

	public void SetItemInCell(MmgLongtimefriendshipItem item, MmgLongtimefriendshipCell cell)
	{
		int itemId = GetIDForItem(item);
		int cellId = GetIDForCell(cell);

		// Only records the new cell; the visuals change when items and cells are updated.
		_state.LongtimefriendshipState[itemId] = cellId;
	}

	private void UpdateItems(bool isWithAnimation, Action endFunction = null)
	{
		for (int i = 0; i < _items.Length; i++)
		{
			_items[i].UpdateState(isWithAnimation);
		}

		// With animation, endFunction runs after the item animation time; without it, endFunction
		// runs at once.
		if (isWithAnimation)
		{
			ProgramAnimationsManager.StartTimer(MmgLongtimefriendshipItem.ANIMATION_TIME, endFunction);
		}
		else endFunction?.Invoke();
	}

	private void UpdateCells(bool isWithAnimation, Action endFunction = null)
	{
		for (int i = 0; i < _cells.Length; i++)
		{
			_cells[i].UpdateState(isWithAnimation);
		}

		if (isWithAnimation)
		{
			ProgramAnimationsManager.StartTimer(MmgLongtimefriendshipCell.ANIMATION_TIME, endFunction);
		}
		else endFunction?.Invoke();
	}
}
}
