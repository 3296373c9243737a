/*
 * Serializable tile entry pairing a GameObject with its right position index.
 */
using System;
using UnityEngine;

namespace MG.MmgNewassignment
{
    [Serializable]
    public struct TileInfo
    {
        public int RightPosition;
        public GameObject Sprite;
    }
}
