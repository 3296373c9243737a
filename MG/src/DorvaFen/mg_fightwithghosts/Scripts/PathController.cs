/*
 * Gives each turn index a list of path points: PathController returns the PathContainer at that
 * index, which builds a Bezier path from its control transforms.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DorvaFen.mg_fightwithghosts.Scripts
{
    public class PathController : MonoBehaviour
    {
        [SerializeField]
        private List<PathContainer> _pathContainers;

        public List<Vector3> GetPathToIndex(int currentTurn)
        {
            return _pathContainers[currentTurn].GetPath;
        }
    }

    [Serializable]
    public sealed class PathContainer
    {
        [SerializeField] private int segmentsPerCurve = 10;

        [SerializeField]
        private List<Transform> _controlPoints;

        public List<Vector3> GetPath
        {
            // The path is rebuilt on every read, so moved control points take effect at once.
            get { return Bezier.GetBezierPath(_controlPoints, segmentsPerCurve); }
        }
    }
}
