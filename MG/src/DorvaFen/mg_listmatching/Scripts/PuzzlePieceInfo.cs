/*
 * Serializable rotation data for one puzzle piece: angles in degrees around z, with 0 as the
 * correct angle.
 */
using System;

namespace DorvaFen.mg_listmatching.Scripts
{
    [Serializable]
    public class PuzzlePieceInfo
    {
        public int CurrentAngle;
        public bool RotationBlockState;
        public int StartAngle;

        private const int CORRECT_ANGLE = 0;
        public int GetCorrectAngle => CORRECT_ANGLE;
    }
}
