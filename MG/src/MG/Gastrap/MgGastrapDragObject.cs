/*
 * Defines a draggable piece for the gas-trap stage along with its shape. CustomCellDrawing marks
 * the cells the piece destroys, indexed [column, row]. FillBoard copies that shape into
 * DestroyingTiles as nested lists indexed [column][row], which is the form the stage reads. A
 * pointer press toggles dragging: the first press hides the shadow and raises OnStartDrag, and the
 * next press shows the shadow again and raises OnDrop.
 */
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.EventSystems;

namespace MG.Gastrap
{
    public class MgGastrapDragObject : SerializedMonoBehaviour, IPointerDownHandler
    {
        [SerializeField]
        private Transform _pivot;
        [SerializeField] 
        private GameObject _shadow;
        [SerializeField]
        private int _rowsCount;
        [SerializeField]
        private int _columnsCount;
        /// <summary>
        /// Shape read by the stage: _destroyingTiles[column][row] is true where a drop clears the
        /// board cell underneath.
        /// </summary>
        [SerializeField]
        private List<List<bool>> _destroyingTiles;
        private bool[,] _initialBoardState;
        /// <summary>
        /// Editable shape grid, [column, row]; it only reaches DestroyingTiles when FillBoard runs.
        /// </summary>
        public bool[,] CustomCellDrawing;
        /// <summary>
        /// True between a start-drag press and the next press; the stage's drag coroutine follows
        /// the pointer while this is set.
        /// </summary>
        public bool IsDragging;
        
        public event Action<MgGastrapDragObject> OnDrop;
        public event Action<MgGastrapDragObject> OnStartDrag;

        public int RowsCount => _rowsCount;
        public int ColumnsCount => _columnsCount;
        public Transform Pivot => _pivot;
        public List<List<bool>> DestroyingTiles => _destroyingTiles;

        /// <summary>
        /// Every press toggles the drag state, so one press picks the piece up and the next one
        /// drops it.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {
            StartStopDrag();
        }

        /// <summary>
        /// IsDragging changes before each event fires, so handlers already see the new state.
        /// </summary>
        public void StartStopDrag()
        {
            if (!IsDragging)
            {
                if (_shadow)
                {
                    _shadow.SetActive(false);
                }
                IsDragging = true;
                OnStartDrag?.Invoke(this);
            }
            else
            {
                if (_shadow)
                {
                    _shadow.SetActive(true);
                }
                IsDragging = false;
                OnDrop?.Invoke(this);
            }
        }

        /// <summary>
        /// Snapshot for Reset; Clone returns a separate array.
        /// </summary>
        private void Awake()
        {
            _initialBoardState = CustomCellDrawing.Clone() as bool[,];
        }

        /// <summary>
        /// Restores only CustomCellDrawing; DestroyingTiles keeps its current contents until
        /// FillBoard runs again.
        /// </summary>
        public void Reset()
        {
            CustomCellDrawing = _initialBoardState.Clone() as bool[,];
        }

        /// <summary>
        /// Toggles the cell on a mouse-down inside rect, marks the GUI as changed and consumes the
        /// event.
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
        /// Replaces the shape with an all-false grid of _columnsCount by _rowsCount.
        /// </summary>
        public void SetCells()
        {
            CustomCellDrawing = new bool[_columnsCount, _rowsCount];
        }
        
        /// <summary>
        /// Rebuilds DestroyingTiles column by column from CustomCellDrawing. For example, a 2x1
        /// grid with [0,0] true and [1,0] false gives [[true],[false]].
        /// </summary>
        public void FillBoard()
        {
            ClearBoard();
            
            for (var x = 0; x < CustomCellDrawing.GetLength(0); x++)
            {
                // The outer list is indexed by column (x), to match the stage's Map[column][row].
                _destroyingTiles.Add(new List<bool>());
                for (var y = 0; y < CustomCellDrawing.GetLength(1); y++)
                {
                    if (CustomCellDrawing[x, y] == false)
                    {
                        _destroyingTiles[x].Add(false);
                    }
                    else
                    {
                        _destroyingTiles[x].Add(true);
                    }
                }
            }
        }
        
        /// <summary>
        /// Called by FillBoard so the rebuilt lists replace the old shape instead of being appended
        /// to it.
        /// </summary>
        public void ClearBoard()
        {
            _destroyingTiles = new List<List<bool>>();
        }
    }
}
