/*
 * Holds the release board's grid of filled cells, indexed [column, row], and builds rows, button
 * packs and blocks from it. FillBoard lays everything out from _pivot, at _scaler world units per
 * cell. Rows and axes read and change CustomCellDrawing while the game is played. Reset restores
 * the grid captured in Awake and tweens the existing blocks back into place.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;
using Utilities;
using DG.Tweening;

public class MgReleaseBoard : SerializedMonoBehaviour
{
    [SerializeField] private Transform _pivot;

    [SerializeField] private MgReleaseBlock _setBlockPrefab;
    [SerializeField] private MgReleaseRow _setRowPrefab;
    [SerializeField] private MgReleaseButtonPack _setButtonPackPrefab;
    [SerializeField] private Canvas _buttonCanvas;

    [SerializeField] private float _scaler;

    [SerializeField] private int _rows;
    [SerializeField] private int _columns;

    [SerializeField] private List<MgReleaseRow> _blockRows;
    [SerializeField] private List<MgReleaseBlock> _spawnedBlocks;

    /// <summary>
    /// A copy of the grid taken at Awake, so play-time edits to CustomCellDrawing can be undone by
    /// Reset.
    /// </summary>
    private bool[,] _initialBoardState;

    /// <summary>
    /// True marks a block. The first index is the column (0 to Columns-1) and the second is the
    /// row.
    /// </summary>
    public bool[,] CustomCellDrawing;

    public AudioClip RightButton { get; set; }
    public AudioClip LeftButton { get; set; }
    public int Rows { get => _rows; }
    public int Columns { get => _columns; }
    public float Scaler { get => _scaler; }
    public List<MgReleaseRow> BlockRows { get => _blockRows; }

    private void Awake()
    {
        // Cloning a bool array copies the values, so later edits to CustomCellDrawing do not reach
        // this copy.
        _initialBoardState = CustomCellDrawing.Clone() as bool[,];
    }

    public void Reset()
    {
        CustomCellDrawing = _initialBoardState.Clone() as bool[,];
        int index = 0;
        // Rows outer and columns inner is the same order FillBoard uses to add blocks, so the
        // index-th true cell lines up with the index-th spawned block.
        for (int y = 0; y < CustomCellDrawing.GetLength(1); y++)
        {
            for (int x = 0; x < CustomCellDrawing.GetLength(0); x++)
            {
                if (CustomCellDrawing[x, y])
                {
                    _spawnedBlocks[index].X = x;

                    _spawnedBlocks[index].transform.DOMove(_pivot.transform.position + (new Vector3(x, -y, 0) * _scaler), 1f);
                    index++;
                }
            }
        }
    }

    private static bool DrawCell(Rect rect, bool value)
    {
        // A mouse press inside the cell's rectangle flips the value, marks the GUI as changed and
        // consumes the event so nothing else handles the click.
        if (Event.current.type == EventType.MouseDown && rect.Contains(Event.current.mousePosition))
        {
            value = !value;
            GUI.changed = true;
            Event.current.Use();
        }

        return value;
    }

    public void SetCells()
    {
        // A new grid of Columns by Rows cells, all false.
        CustomCellDrawing = new bool[_columns, _rows];
    }

    public void FillBoard()
    {
        ClearBoard();
        for (int y = 0; y < CustomCellDrawing.GetLength(1); y++)
        {
            // Each row and its button pack are placed one scale step lower than the previous one,
            // starting from the pivot's height.
            Vector3 pivotPosition = new(0, _pivot.transform.position.y + -y * _scaler, 0);
            MgReleaseButtonPack buttonPack = Instantiate(_setButtonPackPrefab, pivotPosition, Quaternion.identity, _buttonCanvas.transform);
            MgReleaseRow row = Instantiate(_setRowPrefab, pivotPosition, Quaternion.identity, transform);
            row.RowIndex = y;
            row.SetBoard = this;
            row.SetButtonPack = buttonPack;
            _blockRows.Add(row);

            for (int x = 0; x < CustomCellDrawing.GetLength(0); x++)
            {
                if (CustomCellDrawing[x, y])
                {
                    // A block is created only for true cells and becomes a child of its row.
                    // Because x rises inside the loop, each row's Blocks list is sorted by column.
                    MgReleaseBlock block = Instantiate(_setBlockPrefab, _pivot.transform.position + (new Vector3(x, -y, 0) * _scaler), Quaternion.identity, row.transform);
                    block.X = x;
                    _spawnedBlocks.Add(block);
                    row.Blocks.Add(block);
                }
            }
        }
    }

    public void ClearBoard()
    {
        transform.DestroyChildren();
        _buttonCanvas.transform.DestroyChildren();
        // The lists are replaced, so a rebuilt board never keeps references from the previous
        // layout.
        _blockRows = new List<MgReleaseRow>();
        _spawnedBlocks = new List<MgReleaseBlock>();
    }
}
