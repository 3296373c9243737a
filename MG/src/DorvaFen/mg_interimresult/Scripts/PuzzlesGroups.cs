/*
 * Inspector-editable pairing of one draggable piece with the slot it belongs to, exposed through
 * read-only getters.
 */
using UnityEngine;

namespace DorvaFen.mg_interimresult.Scripts
{
    [System.Serializable]
    public class PuzzlesGroups
    {
        [SerializeField] private MgInterimResultPiece _piece;
        [SerializeField] private MgInterimResultSlot _slot;

        public MgInterimResultPiece GetPiece => _piece;
        public MgInterimResultSlot GetSlot => _slot;
    }
}
