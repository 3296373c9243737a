/*
 * Holds a figure's type, its starting column and row, and the id the board assigns in placement
 * order.
 */
using UnityEngine;

namespace MG.Poweroflight
{
    public class MgPoweroflightFigure : MonoBehaviour
    {
        [field: SerializeField] public int Type { get; set; }

        [field: SerializeField] public int DefaultX { get; set; }
        [field: SerializeField] public int DefaultY { get; set; }

        [field: SerializeField] public int Id { get; set; }
    }
}
