using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One hexagon sub-stage: the start values of the cells, the values that solve it, and the event
/// shown once it is solved.
/// </summary>
[System.Serializable]
public class HexagonStageData
{
    public List<int> StageMap;
    public List<int> WinPosition;
    public GameObject WinEvent;
}
