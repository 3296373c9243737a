/*
 * Serializable pair of a container and its correct container, inspector-editable.
 */
using UnityEngine;

namespace DorvaFen.mg_londoncriminals.Scripts
{
    [System.Serializable]
    public struct ContainersInfo
    {
        public Container Container;
        public Container CorrectContainer;
    }
}
