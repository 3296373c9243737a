/*
 * Holds one int-keyed and two PieceType-keyed dictionaries as settable properties.
 */
using System.Collections.Generic;

public class MgGhostFightController
{
    public Dictionary<int, int> setPieces { get; set; }
    public Dictionary<PieceType, float> playerPanel { get; set; }
    public Dictionary<PieceType, float> enemyPanel { get; set; }
    
}
