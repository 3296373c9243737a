/*
 * Holds an editable grid of cell types, a start direction and four corner transforms, plus an
 * IMGUI helper that cycles a cell's type each time the mouse is pressed inside its rectangle.
 */
using Sirenix.OdinInspector;
using UnityEngine;

namespace MG.Breakingtheironmaiden
{
    public class MmgBreakingtheironmaidenScheme : SerializedMonoBehaviour
    {
        [SerializeField] private CellType[] _cellTypes = new CellType[] { CellType.Unavailable, CellType.Empty, CellType.Up, CellType.Right, CellType.Down, CellType.Left, CellType.Start, CellType.Finish };
        [SerializeField] private Color[] _colors = new Color[] { Color.black, Color.white, Color.yellow, Color.cyan, Color.magenta, Color.blue, Color.green, Color.red };

        public CellType[,] Scheme;

        public CellType StartDirection = CellType.Left;
        public Transform UpperLeftCorner;
        public Transform BottomLeftCorner;
        public Transform UpperRightCorner;
        public Transform BottomRightCorner;

        private CellType DrawColoredCell(Rect rect, CellType cellType)
        {
            int ind = System.Array.IndexOf(_cellTypes, cellType);
            if (Event.current.type == EventType.MouseDown && rect.Contains(Event.current.mousePosition))
            {
                // A press moves to the next type in _cellTypes order and wraps after the last one.
                // For example, Finish (index 7) goes back to Unavailable (index 0).
                ind++;
                if (ind >= _cellTypes.Length)
                    ind = 0;

                GUI.changed = true;
                // Setting GUI.changed tells the caller that the value was edited. Using the event
                // marks it as consumed, so other controls in the same GUI pass do not react to
                // this press.
                Event.current.Use();
            }
            return _cellTypes[ind];
        }
    }
}
