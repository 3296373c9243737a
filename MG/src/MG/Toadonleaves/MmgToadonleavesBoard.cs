/*
 * Builds a grid of tiles under this object from Positions, a column-by-row array of template
 * objects. InitCells sizes the array. Generate clears existing children and instantiates the
 * MmgToadonleavesTile of each non-empty cell at the pivot plus (column, -row) times _offset,
 * stores the column as X and the row as Y, and collects the copies in Tiles, which the stage
 * reads.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;
using Utilities;

namespace MG.Toadonleaves
{
    public class MmgToadonleavesBoard : SerializedMonoBehaviour
    {
        [SerializeField]
        private Transform _pivot;
        [SerializeField]
        private float _offset;
        [SerializeField]
        private int _rowsCount;
        [SerializeField]
        private int _columnsCount;
        [SerializeField]
        private List<MmgToadonleavesTile> _tiles;

        /// <summary>
        /// Indexed [column, row]; Generate skips null cells.
        /// </summary>
        public GameObject[,] Positions;

        public int RowsCount => _rowsCount;
        public int ColumnsCount => _columnsCount;
        public List<MmgToadonleavesTile> Tiles => _tiles;
        public float Offset => _offset;
        public Transform Pivot => _pivot;

        public void InitCells()
        {
            // Replaces any existing array with an empty one; Generate reads the bounds of
            // Positions, so an array must exist before it runs.
            Positions = new GameObject[_columnsCount, _rowsCount];
        }
        
        public void Generate()
        {
            ClearBoard();

            for (var i = 0; i < Positions.GetLength(1); i++)
            {
                for (var j = 0; j < Positions.GetLength(0); j++)
                {
                    if (Positions[j, i] == null)
                    {
                        continue;
                    }

                    if (!Positions[j, i].TryGetComponent(out MmgToadonleavesTile pattern))
                    {
                        Debug.LogWarning($"Image in Board not contains MmgToadonleavesTile component!!!!!!!!!!! " +
                                         $"row: {i} column: {j}");
                        continue;
                    }
                    
                    var item = Instantiate(
                        pattern,
                        _pivot.transform.position + new Vector3(j, -i, 0) * _offset,
                        Quaternion.identity, transform);

                    item.X = j;
                    item.Y = i;
                    
                    _tiles.Add(item);
                }
            }
        }
        
        public void ClearBoard()
        {
            // Removes every child, including tiles generated earlier, before a new list is
            // started.
            transform.DestroyChildren();

            _tiles = new List<MmgToadonleavesTile>();
        }
    }
}
