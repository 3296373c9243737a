/*
 * Lays out a grid board in the scene from two cell arrays sized by the serialized column and row
 * counts. InitCells allocates those arrays, and they must exist before Generate reads their
 * bounds. Generate first wipes the board's child objects and lists. It then places one tile per
 * cell and clones a figure wherever a cell's Image carries a figure component. Tiles and figures
 * both sit at the pivot plus their column and row scaled by the offset, with rows growing
 * downward.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using Utilities;

namespace MG.Poweroflight
{
    public class MgPoweroflightBoard : SerializedMonoBehaviour
    {
        [SerializeField] private Transform _pivot;
        [SerializeField] private MgPoweroflightTile _setTilePrefab;
        [SerializeField] private float _offset;
        [SerializeField] private int _rowsCount;
        [SerializeField] private int _columnsCount;
        [SerializeField] private List<MgPoweroflightTile> _tiles;

        /// <summary>
        /// RowsCount = Element.GetLength(1)
        /// ColumnsCount = Element.GetLength(0)
        /// </summary>
        public Image[,] DefaultPosition;
        [Header("win positions:")]
        public Image[,] WinPositions;

        [SerializeField] private List<MgPoweroflightFigure> _figures;

        public int RowsCount => _rowsCount;
        public int ColumnsCount => _columnsCount;

        public List<MgPoweroflightTile> Tiles => _tiles;
        public List<MgPoweroflightFigure> Figures => _figures;

        public float Offset => _offset;
        public Transform Pivot => _pivot;

        public void InitCells()
        {
            // Indexed [column, row]; calling this again discards anything assigned to the previous
            // arrays.
            DefaultPosition = new Image[_columnsCount, _rowsCount];
            WinPositions = new Image[_columnsCount, _rowsCount];
        }

        public void Generate()
        {
            ClearBoard();
            int figureId = 0;
            // Rows form the outer loop and columns the inner one, so tiles and figure ids are
            // produced in row-major order.
            for (int i = 0; i < DefaultPosition.GetLength(1); i++)
            {
                for (int j = 0; j < DefaultPosition.GetLength(0); j++)
                {
                    // With an offset of 100, row 1 column 2 lands at the pivot plus (200, -100,
                    // 0).
                    var temp = Instantiate(_setTilePrefab, _pivot.transform.position + new Vector3(j, -i, 0) * _offset,
                        Quaternion.identity, transform);
                    temp.X = j;
                    temp.Y = i;
                    _tiles.Add(temp);

                    if (DefaultPosition[j, i] == null)
                        continue;

                    if (!DefaultPosition[j, i].TryGetComponent(out MgPoweroflightFigure figure))
                    {
                        Debug.LogWarning(
                            $"Image in Board not contains MgPoweroflightFigure component!!!!!!!!!!! row: {i} column: {j}");
                        continue;
                    }

                    MgPoweroflightFigure newFigure = Instantiate(figure,
                        _pivot.transform.position + new Vector3(j, -i, 0) * _offset, Quaternion.identity,
                        transform);
                    newFigure.DefaultX = j;
                    newFigure.DefaultY = i;
                    // Only cloned figures consume an id, so ids run consecutively from 0 even when
                    // cells are empty or lack the component.
                    newFigure.Id = figureId;
                    _figures.Add(newFigure);
                    figureId++;
                }
            }
        }

        public void ClearBoard()
        {
            // Tiles and figures are created as children of this transform, so this call removes
            // them before the lists are replaced.
            transform.DestroyChildren();
            _tiles = new List<MgPoweroflightTile>();
            _figures = new List<MgPoweroflightFigure>();
        }
    }
}
