/*
 * Holds a settable list of System.Numerics vectors, not Unity's Vector3.
 */
using System.Collections.Generic;
using System.Numerics;

public class MgMysteriousSystemsController
{
    public List<Vector3> setPieces { get; set; }

}
