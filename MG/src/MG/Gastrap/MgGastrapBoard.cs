/*
 * Builds and restores the tile grid for the gas-trap board. CustomCellDrawing is indexed [column,
 * row], and a true cell means a tile belongs there. FillBoard clears the children and instantiates
 * one tile per true cell, scanning row by row. Each tile is placed at the pivot plus (column,
 * -row) times _offset, so rows run downward. Awake snapshots the grid so that Reset can restore it
 * and tween the existing tiles back into place.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine;
using Utilities;

namespace MG.Gastrap
{
    public class MgGastrapBoard : SerializedMonoBehaviour
    {
        [SerializeField]
        private Transform _pivot;
        [SerializeField]
        private MgGastrapTile _setTilePrefab;
        [SerializeField]
        private float _offset;
        [SerializeField]
        private int _rowsCount;
        [SerializeField]
        private int _columnsCount;
        [SerializeField] 
        private List<MgGastrapTile> _tiles;
        /// <summary>
        /// Filled cells of the board, indexed [column, row]; SetCells sizes it as [_columnsCount,
        /// _rowsCount].
        /// </summary>
        public bool[,] CustomCellDrawing;
        /// <summary>
        /// Copy of CustomCellDrawing taken in Awake, so edits made at runtime can be undone by
        /// Reset.
        /// </summary>
        private bool[,] _initialBoardState;
        
        public int RowsCount => _rowsCount;
        public int ColumnsCount => _columnsCount;
        public float Offset => _offset;
        public Transform Pivot => _pivot;
        public List<MgGastrapTile> Tiles => _tiles;
        
        private void Awake()
        {
            // Clone gives a separate array, so later writes to CustomCellDrawing leave the
            // snapshot unchanged.
            _initialBoardState = CustomCellDrawing.Clone() as bool[,];
        }

        /// <summary>
        /// Restores the grid from the Awake snapshot and moves the already existing tiles back over
        /// one second, without creating any new ones.
        /// </summary>
        public void Reset()
        {
            CustomCellDrawing = _initialBoardState.Clone() as bool[,];
            
            // Steps through _tiles in the same row-by-row order FillBoard used, so the nth true
            // cell gets the nth tile; _tiles must hold at least as many tiles as there are true
            // cells.
            var counter = 0;
            for (var y = 0; y < CustomCellDrawing.GetLength(1); y++)
            {
                for (var x = 0; x < CustomCellDrawing.GetLength(0); x++)
                {
                    if (!CustomCellDrawing[x, y])
                    {
                        continue;
                    }
                    
                    _tiles[counter].X = x;
                    // Same placement as FillBoard. For example, column 2, row 1 with offset 100
                    // lands at pivot + (200, -100, 0).
                    var destination = _pivot.transform.position +
                                      new Vector3(x, -y, 0) * _offset;
                    _tiles[counter].transform.DOMove(destination,1);
                    counter++;
                };
            }
        }
        
        /// <summary>
        /// Flips the cell when a mouse-down lands inside rect, sets GUI.changed and consumes the
        /// event so no other control reacts to the same click.
        /// </summary>
        private static bool DrawCell( Rect rect, bool value )
        {
            if (Event.current.type == EventType.MouseDown && rect.Contains(Event.current.mousePosition))
            {
                value = !value;
                GUI.changed = true;
                Event.current.Use();
            }

            return value;
        }

        /// <summary>
        /// Discards any drawing and allocates an all-false grid of the configured size.
        /// </summary>
        public void SetCells()
        {
            CustomCellDrawing = new bool[_columnsCount, _rowsCount];
        }
        
        /// <summary>
        /// Clears first so that rebuilding never leaves the old tiles or list entries behind.
        /// </summary>
        public void FillBoard()
        {
            ClearBoard();
            
            for (var y = 0; y < CustomCellDrawing.GetLength(1); y++)
            {
                for (var x = 0; x < CustomCellDrawing.GetLength(0); x++)
                {
                    if (!CustomCellDrawing[x, y])
                    {
                        continue;
                    }
                    
                    // Each tile is parented to this board, so ClearBoard's child destruction also
                    // removes it.
                    var tile = Instantiate(_setTilePrefab, _pivot.transform.position +
                                                           new Vector3(x, -y, 0) * _offset, Quaternion.identity, transform);
                    tile.X = x;
                    tile.Y = y;
                    _tiles.Add(tile);
                };
            }
        }
        
        /// <summary>
        /// Destroys every child of this transform and then starts an empty tile list.
        /// </summary>
        public void ClearBoard()
        {
            transform.DestroyChildren();
            _tiles = new List<MgGastrapTile>();
        }
    }
}
