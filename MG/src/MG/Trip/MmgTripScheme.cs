/*
 * Holds the Trip board layout as a 2D grid of cell types, indexed [column, row], plus four corner
 * transforms the stage uses to place cells. DrawColoredCell handles an IMGUI mouse press inside a
 * cell's rect by moving that cell to the next type in _cellTypes.
 */
using Sirenix.OdinInspector;
using UnityEngine;

namespace MG.Trip
{
    public class MmgTripScheme : SerializedMonoBehaviour
    {
        [SerializeField]
        private CellType[] _cellTypes = { CellType.Unavailable, CellType.Empty, CellType.Start, CellType.Finish };

        [SerializeField]
        private Color[] _colors = { Color.black, Color.white, Color.green, Color.red };

        public CellType[,] Scheme;

        public Transform UpperLeftCorner;
        public Transform BottomLeftCorner;
        public Transform UpperRightCorner;
        public Transform BottomRightCorner;

        CellType DrawColoredCell(Rect rect, CellType cellType)
        {
            var typeIndex = System.Array.IndexOf(_cellTypes, cellType);

            if (Event.current.type == EventType.MouseDown && rect.Contains(Event.current.mousePosition))
            {
                // Wraps to the first type. With the default four types, Finish at index 3 goes
                // back to Unavailable at index 0.
                typeIndex = typeIndex + 1 >= _cellTypes.Length ? 0 : typeIndex + 1;
                GUI.changed = true;
                // Marks the event as consumed so no other control also reacts to this press.
                Event.current.Use();
            }
            
            return _cellTypes[typeIndex];
        }
    }
}
