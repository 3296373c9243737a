/*
 * Serializable structs Unity can edit in the inspector: a container paired with its correct
 * container, and per-stage animation names, each a static clip plus lip-sync clips, the second
 * stage adding one more name.
 */
using UnityEngine;

namespace DorvaFen.mg_constancesstory.Scripts
{
    [System.Serializable]
    public struct ContainersInfo
    {
        public MgConstancesStoryContainer Container;
        public MgConstancesStoryContainer CorrectContainer;
    }

    [System.Serializable]
    public struct FirstStageAnimationNames
    {
        public string constanceStatic;
        public string[] ConstanceLipSyncs;
    }

    [System.Serializable]
    public struct SecondStageAnimationNames
    {
        public string constanceStatic;
        public string[] ConstanceLipSyncs;
        public string give_queenssignetring;
    }
}
