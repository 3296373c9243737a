/*
 * Node of the route graph: lists the nodes reachable from it and holds its occupying pin, or null,
 * in SetKnot.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MG.RoadToParis {
    public class MmgRoadToParisPath : MonoBehaviour {
        [SerializeField] private List<MmgRoadToParisPath> _possiblePaths;

        public List<MmgRoadToParisPath> PossiblePaths {
            get { return _possiblePaths; }
            set { _possiblePaths = value; }
        }

        public MmgRoadToParisPin SetKnot { get; set; }
    }
}
