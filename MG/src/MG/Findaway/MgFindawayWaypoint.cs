/*
 * Waypoint node linking to its neighbours by direction; GetNext returns the first link for a
 * direction, or null when there is none.
 */
using System;
using UnityEngine;

namespace MG.Findaway
{
    public class MgFindawayWaypoint : MonoBehaviour
    {
        [SerializeField] private MgFindawayStage.WaypointData[] _connectedWaypoints;

        public MgFindawayStage.WaypointData GetNext(MgFindawayStage.Direction direction)
        {
            return Array.Find(_connectedWaypoints, waypoint => waypoint.Direction == direction);
        }
    }
}
