/*
 * Moves an axe that drops down its column of the release board. Whenever any row finishes sliding,
 * the axe falls as far as the empty cells below it allow. Every row at or above its new height is
 * then locked, and the stage is asked to check the axes. A Y of -1 means the axe is waiting above
 * the board.
 */
using UnityEngine;
using DG.Tweening;

public class MgReleaseAxe : MonoBehaviour
{
    [SerializeField] private MgReleaseFirstStage _setStage;
    [SerializeField] private MgReleaseBoard _setBoard;

    /// <summary>
    /// Column index into the board grid.
    /// </summary>
    [SerializeField] private int x;
    /// <summary>
    /// Row index the axe is resting in, where -1 is above the first row.
    /// </summary>
    [SerializeField] private int y;

    public Vector3 InitialPosition { get; set; }

    public int X { get => x; set => x = value; }

    public int Y { get => y; set => y = value; }

    private void Awake()
    {
        // Captured on the first frame, so Reset and the stage's Skip both measure from the scene
        // placement.
        InitialPosition = transform.position;
    }



    private void Start()
    {
        // Subscribes to a static event, so the axe reacts to a move finished by any row.
        MgReleaseRow.RowMoved += MoveDown;
    }

    public void Reset()
    {
        transform.DOMove(InitialPosition, 1f);
        y = -1;
    }

    private void MoveDown()
    {
        // An axe already on the bottom row has nowhere to fall, and this check also stops CellBusy
        // from reading past the last row.
        if (y >= _setBoard.Rows - 1)
        {
            return;
        }

        if (CellBusy())
        {
            return;
        }

        StaticInstance<AudioSystem>.Instance.PlayEffectSound(_setStage.GetAxeFall, false, 1f, 1f);

        // Walks downward until the next cell is filled or the bottom row is reached. For example,
        // with Y = -1 and column cells in rows 0 and 1 empty but row 2 filled, it stops at Y = 1
        // after 2 moves.
        int coundMoves = 0;
        while (y < _setBoard.Rows - 1)
        {
            if (CellBusy())
            {
                break;
            }
            y++;
            coundMoves++;
        }

        // Rows 0 to Y are locked so they can no longer slide after the axe has passed them.
        for (int i = 0; i <= Y; i++)
        {
            _setBoard.BlockRows[i].RowLocked = true;
        }

        // Tweens down by one board scale per row crossed, and reports to the stage only when it
        // lands.
        transform.DOMove(transform.position + Vector3.down * _setBoard.Scaler * coundMoves, 1f).OnComplete(() => _setStage.CheckAxes());
    }

    private bool CellBusy()
    {
        // Looks at the cell directly below the axe. From Y = -1 this is row 0.
        return _setBoard.CustomCellDrawing[x, y + 1];
    }

    private void OnDestroy()
    {
        MgReleaseRow.RowMoved -= MoveDown;
    }
}
