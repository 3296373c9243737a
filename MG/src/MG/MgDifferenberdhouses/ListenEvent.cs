/*
 * Serializable pair of a MonoBehaviour reference and a float value.
 */
using UnityEngine;

namespace MG.MgDifferenberdhouses
{
    [System.Serializable]
    public struct ListenEvent
    {
        public MonoBehaviour Event;
        public float Value;
    }
}
