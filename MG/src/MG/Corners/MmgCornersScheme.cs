/*
 * Holds the board layout as a two-dimensional grid plus the four corner transforms the stage uses
 * to size and place cells. Scheme is indexed [column, row]. -1 marks a blocked cell, 0 an empty
 * one, and a positive value is the chip type that starts there.
 */
using UnityEngine;
using Sirenix.OdinInspector;

namespace MG.Corners
{
    public class MmgCornersScheme : SerializedMonoBehaviour
    {
        public int[,] Scheme;
        public Transform UpperLeftCorner;
        public Transform BottomLeftCorner;
        public Transform UpperRightCorner;
        public Transform BottomRightCorner;

        [SerializeField] private int[] _chipTypes = new int[] { 1, 2, 3, 4 };

        [SerializeField] private Color[] _colors = new Color[] { Color.yellow, Color.red, Color.green, Color.blue };

        /// <summary>
        /// A click on a non-blocked cell cycles its value 0→1→2→3→4→0 and consumes the event. Cells
        /// holding -1 are left as they are.
        /// </summary>
        private int DrawColoredCell(Rect rect, int value)
        {
            var evt = Event.current;

            if (evt.type == EventType.MouseDown && rect.Contains(evt.mousePosition) && value != -1)
            {
                value++;
                value = value > 4 ? 0 : value;
                GUI.changed = true;
                evt.Use();
            }

            return value;
        }
    }
}
