using System.Collections.Generic;
using UnityEngine;

///<summary>
/// This script is a helper for the KnotPermutation stage
///</summary>

public class PossibleKnotPaths : MonoBehaviour
{
    [SerializeField] private List<PossibleKnotPaths> _possiblePaths;
    public List<PossibleKnotPaths> PossiblePaths { get { return _possiblePaths; } set { _possiblePaths = value; } }
    /// <summary>
    /// Null means the point is free; a knot may move onto it.
    /// </summary>
    public KnotPermutation SetKnot { get; set; }
}
