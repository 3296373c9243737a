/*
 * Serializable pair linking a board container to the container it should match.
 */
using UnityEngine;

namespace DorvaFen.mg_investigationboard.Scripts
{
    [System.Serializable]
    public struct ContainersInfo
    {
        public MgInvestigationBoardContainer Container;
        public MgInvestigationBoardContainer CorrectContainer;
    }
}
