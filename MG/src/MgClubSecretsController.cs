/*
 * Saved wire puzzle layout, mapping each slot index to the index of the piece it holds.
 */
using System.Collections.Generic;

public class MgClubSecretsController
{
    public Dictionary<int, int> setPieces { get; set; }
}
