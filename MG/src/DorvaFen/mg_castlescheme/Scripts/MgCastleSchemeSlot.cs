/*
 * Holds whether a piece occupies this slot. Pieces set and clear it.
 */
using UnityEngine;

namespace DorvaFen.mg_castlescheme.Scripts
{
    public class MgCastleSchemeSlot : MonoBehaviour
    {
        public bool IsBusy { get; set; }
    }
}
