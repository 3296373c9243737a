/*
 * Serialized pairing of a piece with the slot it starts in and the slot it belongs in, exposed
 * through getters only.
 */
using System;
using UnityEngine;

namespace DorvaFen.mg_castlescheme.Scripts
{
    [Serializable]
    public class PieceGroup
    {
        [SerializeField] private MgCastleSchemePiece _piece;
        [SerializeField] private int _startSlotId;
        [SerializeField] private int _correctSlotId;
        public MgCastleSchemePiece GetPiece => _piece;
        public int GetStartSlotId => _startSlotId;
        public int GetCorrectSlotId => _correctSlotId;
    }
}
