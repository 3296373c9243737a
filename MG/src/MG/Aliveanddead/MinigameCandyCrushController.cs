/*
 * Holds an empty manager class marked obsolete and a serializable Layer that pairs a move distance
 * with an array of tiles.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using Random = UnityEngine.Random;

namespace MG.Aliveanddead
{
    [Obsolete]
    public class MgAliveanddeadManager : MG.Base.AMgSingleStageManager<MgAliveanddeadStage.State>
    {
    }

    [Serializable]
    public class Layer
    {
        public float DistanceToMove;
        public MgAliveanddeadTile[] Tiles;
    }
}
