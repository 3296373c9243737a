/*
 * Builds a staggered grid of tile objects from the two-dimensional array CustomCellDrawing, which
 * is indexed as [column, row] and holds one Types value per cell. SetCells allocates that array
 * from the column and row counts, and SpawnBoard turns it into tiles. SpawnBoard first clears the
 * board, so calling it again rebuilds the board instead of adding to it. Awake keeps a copy of the
 * array as it stood at startup. DrawCell is a click handler for one cell that cycles its value
 * through the Types values.
 */
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;
using Utilities;
using Object = UnityEngine.Object;


namespace MG.Pursuit2
{
        public class MgPursuitBoard : SerializedMonoBehaviour
        {
            [SerializeField]
            private Transform _pivot;
        
            [SerializeField]
            private MgPursuitTile _tilePrefab;
        
            [SerializeField]
            private MgPursuitTile _activeTilePrefab;
        
            [SerializeField] 
            private float _offsetX;

            [SerializeField] 
            private float _offsetY;    
        
            [SerializeField] 
            private int _rowsCount;
            public int RowsCount => _rowsCount;
            
            [SerializeField] 
            private int _columnsCount;
            public int ColumnsCount => _columnsCount;

            public float Offset => _offsetX;

            public Transform Pivot => _pivot;

            [SerializeField] 
            private List<MgPursuitTile> _tiles;

            public List<MgPursuitTile> Tiles => _tiles;

            private int[,] _initialBoardState;

            public int[,] CustomCellDrawing;

            private void Awake()
            {
                // Clone copies the int values, so later edits to CustomCellDrawing leave this
                // snapshot unchanged; CustomCellDrawing must already be assigned when Awake runs.
                _initialBoardState = (int[,])CustomCellDrawing.Clone();
            }

            private static int DrawCell(Rect rect, int value)
            {
                if (Event.current.type == EventType.MouseDown && rect.Contains(Event.current.mousePosition))
                {
                    // The value wraps around the count of Types values. With three values, a click
                    // steps 0→1, 1→2 and 2→0, and any value above the last also resets to 0.
                    value = value >= Enum.GetValues(typeof(Types)).Length - 1 ? 0 : value  + 1;
                    GUI.changed = true;
                    // The event is consumed so that no other control handles the same click.
                    Event.current.Use();
                }

                return value;
            }

            public void SetCells()
            {
                // Every cell of the new array is 0, so all earlier drawing is discarded.
                CustomCellDrawing = new int[_columnsCount, _rowsCount];
            }
            public void SpawnBoard()
            {
                ClearBoard();
                // The outer loop runs over rows and the inner loop over columns, so a cell's index
                // in _tiles is row × columns + column.
                for (int j = 0; j < CustomCellDrawing.GetLength(1); j++)
                {
                    for (int i = 0; i < CustomCellDrawing.GetLength(0); i++)
                    {
                        MgPursuitTile tile = _activeTilePrefab;
                        // Only Inactive cells get the non-interactive prefab; every other type gets
                        // the active one.
                        if (CustomCellDrawing[i, j] == (int)Types.Inactive)
                        {
                            tile = _tilePrefab;
                        }
                        Vector3 offsetY = new Vector3(0, 0, 0);
                        if (i % 2 != 0)
                        {
                            // Odd columns sit half a row lower. With _offsetY 10, the cell at
                            // column 1, row 2 lands at pivot y − 20 − 5 = −25.
                            offsetY = new Vector3(0, -_offsetY / 2, 0);    
                        }
                        // Tiles are parented to the board, which is why ClearBoard's
                        // DestroyChildren removes them.
                        var currentTile = Object.Instantiate(tile, _pivot.transform.position + new Vector3(i, 0 , 0) * _offsetX + new Vector3(0, -j, 0) * _offsetY + offsetY, Quaternion.identity, transform);
                        currentTile.X = i;
                        currentTile.Y = j;
                        currentTile.Type = CustomCellDrawing[i, j];
                        _tiles.Add(currentTile);
                    }
                }
            }

            public void ClearBoard()
            {
                transform.DestroyChildren();
                // A fresh list replaces the old one, so references to the old Tiles list keep the
                // destroyed entries.
                _tiles = new List<MgPursuitTile>();
            }
        }
}
