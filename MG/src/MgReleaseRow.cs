/*
 * Controls one board row whose blocks slide together, all the way to the left or right wall, when
 * its buttons are pressed. Each move updates the blocks' column indices and the board's grid for
 * this row. It then animates the blocks and raises the static RowMoved event so the axes can try
 * to fall. A locked row ignores its buttons.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class MgReleaseRow : MonoBehaviour
{
    [SerializeField] private int _rowIndex;
    /// <summary>
    /// Ordered by column, so the first entry is the leftmost block and the last entry is the
    /// rightmost.
    /// </summary>
    [SerializeField] private List<MgReleaseBlock> _blocks;
    [SerializeField] private MgReleaseBoard _setBoard;
    [SerializeField] private MgReleaseButtonPack _setButtonPack;

    /// <summary>
    /// Shared by every row, so one row finishing a move notifies every subscriber.
    /// </summary>
    public static Action RowMoved;
    public static Action OnMoveRowLeft;
    public static Action OnMoveRowRight;

    public bool RowLocked { get; set; }
    public MgReleaseBoard SetBoard { get => _setBoard; set => _setBoard = value; }
    public int RowIndex { get => _rowIndex; set => _rowIndex = value; }
    public List<MgReleaseBlock> Blocks { get => _blocks; set => _blocks = value; }
    public MgReleaseButtonPack SetButtonPack { get => _setButtonPack; set => _setButtonPack = value; }

    private void Start()
    {
        _setButtonPack.LeftButton.onClick.AddListener(MoveLeft);
        _setButtonPack.RightButton.onClick.AddListener(MoveRight);
    }

    private void MoveLeft()
    {
        if (RowLocked)
        {
            return;
        }
        // Nothing happens when the leftmost block is already at column 0.
        if (_blocks[0].X <= 0)
        {
            return;
        }

        StaticInstance<AudioSystem>.Instance.PlayEffectSound(_setBoard.LeftButton, false, 1f, 1f);

        int moveCount = 0;
        // Shifts every block one column left until the leftmost block reaches column 0. The
        // distance is counted, so a row starting at column 3 moves 3 steps.
        while (_blocks[0].X >= 1)
        {
            foreach (var block in _blocks)
            {
                block.X -= 1;
            }
            moveCount++;
        }

        MoveRowContainerLeft();
        StartCoroutine(MoveRoutine(Vector3.left * moveCount, 1f));
    }

    private void MoveRight()
    {
        if (RowLocked)
        {
            return;
        }
        // Nothing happens when the rightmost block is already in the last column.
        if (_blocks[^1].X >= _setBoard.Columns - 1)
        {
            return;
        }

        StaticInstance<AudioSystem>.Instance.PlayEffectSound(_setBoard.RightButton, false, 1f, 1f);

        int moveCount = 0;
        while (_blocks[^1].X < _setBoard.Columns - 1)
        {
            foreach (var block in _blocks)
            {
                block.X += 1;
            }
            moveCount++;
        }

        MoveRowContainerRight();
        StartCoroutine(MoveRoutine(Vector3.right * moveCount, 1f));
    }

    /// <summary>
    /// Rotates leading empty cells to the end until the first cell is filled, which keeps the gaps
    /// between blocks. For example, F,T,F,T,F becomes T,F,T,F,F. An all-empty row comes out
    /// unchanged.
    /// </summary>
    private void MoveRowContainerLeft()
    {
        List<bool> row = new List<bool>();
        for (int i = 0; i < SetBoard.CustomCellDrawing.GetLength(0); i++)
        {
            row.Add(SetBoard.CustomCellDrawing[i, _rowIndex]);
        }

        for (int i = 0; i < row.Count; i++)
        {
            if (row[0])
            {
                break;
            }
            row.RemoveAt(0);
            row.Add(false);
        }

        for (int i = 0; i < SetBoard.CustomCellDrawing.GetLength(0); i++)
        {
            SetBoard.CustomCellDrawing[i, _rowIndex] = row[i];
        }
    }

    private void MoveRowContainerRight()
    {
        List<bool> row = new List<bool>();
        for (int i = 0; i < SetBoard.CustomCellDrawing.GetLength(0); i++)
        {
            row.Add(SetBoard.CustomCellDrawing[i, _rowIndex]);
        }

        // The mirror of the left shift: trailing empty cells are moved to the front until the last
        // cell is filled.
        for (int i = 0; i < row.Count; i++)
        {
            if (row[^1])
            {
                break;
            }
            row.RemoveAt(row.Count - 1);
            row.Insert(0, false);
        }

        for (int i = 0; i < SetBoard.CustomCellDrawing.GetLength(0); i++)
        {
            SetBoard.CustomCellDrawing[i, _rowIndex] = row[i];
        }
    }

    private IEnumerator MoveRoutine(Vector3 direction, float movementDuration)
    {
        // Input stays locked until the blocks have finished moving. Each block's tween starts one
        // frame after the previous block's.
        LockController.Instance.Lock(this);
        foreach (var block in _blocks)
        {
            block.transform.DOLocalMove(block.transform.localPosition + direction * _setBoard.Scaler, movementDuration);
            yield return null;
        }

        // Waiting the full duration after the last tween starts means RowMoved is raised only once
        // the blocks have stopped.
        yield return new WaitForSeconds(movementDuration);

        RowMoved?.Invoke();
        LockController.Instance.UnLock(this);
    }

    private void OnDestroy()
    {
        _setButtonPack.LeftButton.onClick.RemoveListener(MoveLeft);
        _setButtonPack.RightButton.onClick.RemoveListener(MoveRight);
    }
}
