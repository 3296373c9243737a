/*
 * A puzzle stage where the player links pairs of cells with lines until every cell has exactly its
 * required line count. Picking one cell and then another takes the first free line slot, records
 * the pair of cell indices in State.Connections and draws the line; clicking a drawn line removes
 * it. OnStateUpdate raises the state after each change, and UpdateState reapplies it. Beginning
 * and ending fade a canvas group while the lock controller holds input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using JetBrains.Annotations;
using MG.Base;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class MgLightPowerStage : AMgStageController<MgLightPowerStage.State>
{
	[SerializeField] private MgLightPowerCell[] _cells;
	[SerializeField] private MgLightPowerLine[] _lines;
	[SerializeField] private Vector2[] _winConnections;
	[SerializeField] private List<ActionStep> _winSteps;
	[SerializeField] private CanvasGroup _canvasGroup;

	/// <summary>
	/// The first cell of a pending pair, or null when nothing is selected.
	/// </summary>
	private MgLightPowerCell _selectedCell;

	public override event Action<IMgStageState> OnStateUpdate;
	public override event Action OnStageCompleted;
	public override event Action OnStageFailed = delegate {  };

	public override void Init()
	{
		for (int i = 0; i < _cells.Length; i++)
		{
			_cells[i].OnClick -= OnCellClick;
			_cells[i].OnClick += OnCellClick;
		}
	}

	public override IMgStageState GetDefaultState()
	{
		foreach (var cells in _cells)
		{
			cells.ResetCell();
		}

		// Cells start at 0 and every Connections entry is null, so every line slot is free.
		State state = new State
		{
			Cells = new int[_cells.Length],
			Connections = new int[_lines.Length][],
		};

		return state;
	}

	public override void BeginStage(Action onComplete)
	{
		// Input stays locked until the fade-in finishes and raycasts are turned on.
		LockController.Instance.Lock(this);

		_canvasGroup
			.DOFade(1, 0.5f)
			.OnComplete(() =>
			{
				_canvasGroup.blocksRaycasts = true;
				LockController.Instance.UnLock(this);
				base.BeginStage(onComplete);
			});
	}

	public override void SetVisibleForReset(bool isVisible, Action onComplete)
	{
		_canvasGroup
			.DOFade(isVisible ? 1f : 0f, 0.3f)
			.OnComplete(() => { onComplete?.Invoke(); });
	}

	public override void EndStage(Action onComplete)
	{
		LockController.Instance.Lock(this);

		// The win steps run first; the fade-out, unlock and base completion follow in their
		// callback.
		Executor.Execute(_winSteps, null, () =>
			_canvasGroup
				.DOFade(0, 0.5f)
				.OnComplete(() =>
				{
					_canvasGroup.blocksRaycasts = false;
					LockController.Instance.UnLock(this);
					base.EndStage(onComplete);
				}));
	}

	/// <summary>
	/// True when no cell has a count other than its maximum; with an empty cell array it is true.
	/// </summary>
	public override bool CheckWin() =>
		!_cells.Any(cell => !cell.IsCorrectLineCount());

	public override System.Collections.IEnumerator Skip(bool isChained)
	{
		// Removes every drawn line through the normal click handler, so cell counts and state drop
		// back to zero.
		for (int i = 0; i < _state.Connections.Length; i++)
		{
			if (_state.Connections[i] != null) {
				OnLineClick(_lines[i]);
			}
		}

		if (_selectedCell != null)
		{
			_selectedCell.SelectCell(false);
			_selectedCell = null;
		}

		// Each win entry holds two cell indices in x and y; clicking them in turn selects the
		// first cell and connects it to the second.
		for (var i = 0; i < _winConnections.Length; i++)
		{
			OnCellClick(_cells[(int)_winConnections[i].x]);
			OnCellClick(_cells[(int)_winConnections[i].y]);
		}
		yield return null;
	}

	public override void UpdateState(State state)
	{
		// The stage keeps the object it is given, so later clicks change it in place.
		_state = state;

		for (int i = 0; i < _state.Cells.Length; i++)
		{
			// The LineCount setter redraws each cell's markers and dots.
			_cells[i].LineCount = _state.Cells[i];
		}

		for (int i = 0; i < _state.Connections.Length; i++)
		{
			if (_state.Connections[i] == null)
			{
				_lines[i].GetComponent<Image>().raycastTarget = false;
				_lines[i].gameObject.SetActive(false);
				_lines[i].OnClick -= OnLineClick;
			}
			else
			{
				// A slot's entry holds two cell indices, so line slot i is drawn between those two
				// cells.
				PlaceLine(_cells[_state.Connections[i][0]],  _cells[_state.Connections[i][1]], i);
			}
		}

		// Removing the handler before adding it keeps one handler per cell even when this runs
		// more than once.
		for (int i = 0; i < _cells.Length; i++)
		{
			_cells[i].OnClick -= OnCellClick;
			_cells[i].OnClick += OnCellClick;
		}
	}

	private void OnCellClick(MgLightPowerCell curCell)
	{
		if (_selectedCell == null)
		{
			_selectedCell = curCell;
			curCell.SelectCell(true);
		}
		else
		{
			// Clicking the selected cell again cancels the selection.
			if (_selectedCell == curCell)
			{
				_selectedCell = null;
				curCell.SelectCell(false);
				return;
			}
			
			int cell_1 = Array.IndexOf(_cells, _selectedCell);
			int cell_2 = Array.IndexOf(_cells, curCell);
			
			// A pair already joined by a line is refused, and the first cell stays selected.
			if (CheckDuplicate(cell_1, cell_2))
			{
				return;
			}
			
			// Nothing is connected if every slot is in use, so the number of lines caps how many
			// connections can exist.
			int availableLine = Array.IndexOf(_state.Connections, null);
			if (availableLine < 0)
			{
				return;
			}

			_selectedCell.SelectCell(false);
			_selectedCell.ConnectionCreated();
			curCell.ConnectionCreated();
			// State counts are copied from the cells after the increment, so both stay equal.
			_state.Cells[cell_1] = _selectedCell.LineCount;
			_state.Cells[cell_2] = curCell.LineCount;

			_state.Connections[availableLine] = new[] { cell_1, cell_2 };

			PlaceLine(_selectedCell, curCell, availableLine);
			
			_selectedCell = null;

			OnStateUpdate?.Invoke(_state);

			if (CheckWin())
			{
				OnStageCompleted?.Invoke();
			}
		}
	}

	private void OnLineClick(MgLightPowerLine curLine)
	{
		curLine.gameObject.SetActive(false);
		
		int lineIdx = Array.IndexOf(_lines, curLine);
		// Each endpoint loses one line, and its saved count follows.
		for (int i = 0; i < _state.Connections[lineIdx].Length; i++)
		{
			int cellIdx = _state.Connections[lineIdx][i];
			_cells[cellIdx].ConnectionDestroyed();
			_state.Cells[cellIdx] = _cells[cellIdx].LineCount;
		}

		_lines[lineIdx].gameObject.SetActive(false);
		_lines[lineIdx].GetComponent<Image>().raycastTarget = false;
		
		_state.Connections[lineIdx] = null;
		
		OnStateUpdate?.Invoke(_state);
	}

	private bool CheckDuplicate(int cell_1, int cell_2)
	{
		// Counts how many endpoints of each slot equal either cell; two matches mean the pair is
		// already linked. Example: an existing [1,2] checked against 2 and 1 gives 2 and returns
		// true, while [1,3] gives only 1.
		for (int i = 0; i < _state.Connections.Length; i++)
		{
			int linesFound = 0;
			
			if (_state.Connections[i] != null)
			{
				for (int e = 0; e < _state.Connections[i].Length; e++)
				{
					if (_state.Connections[i][e] == cell_1 || _state.Connections[i][e] == cell_2)
					{
						linesFound++;
					}
				}

				if (linesFound > 1)
				{
					return true;
				}
			}
		}

		return false;
	}

	private void PlaceLine(MgLightPowerCell _selectedCell, MgLightPowerCell curCell, int lineIdx)
	{
		var endPosition = (Vector2)curCell.transform.position;
		var middlePosition = (Vector2)_selectedCell.transform.position;

		var widthVector = endPosition - middlePosition;

		float width = widthVector.magnitude;
		// Example: from (0,0) to (3,4) the length is 5 and the angle about 53.13 degrees.
		float angle = Mathf.Atan2(widthVector.normalized.y, widthVector.normalized.x) * Mathf.Rad2Deg;

		var rt = _lines[lineIdx].GetComponent<RectTransform>();
		rt.transform.position = middlePosition;

		rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, width);
		// The line's length lies along its vertical axis, so 90 degrees is subtracted to turn that
		// axis toward the end cell; 53.13 becomes a rotation of -36.87.
		rt.transform.rotation = Quaternion.Euler(0, 0, angle - 90);
		
		_lines[lineIdx].gameObject.SetActive(true);
		_lines[lineIdx].GetComponent<Image>().raycastTarget = true;
		_lines[lineIdx].OnClick -= OnLineClick;
		_lines[lineIdx].OnClick += OnLineClick;
	}
	
	/// <summary>
	/// Connections has one entry per line slot, each either null or a pair of cell indices; Cells
	/// mirrors each cell's line count.
	/// </summary>
	[Serializable]
	public class State : IMgStageState
	{
		public int[][] Connections;
		public int[] Cells;
	}
}
