/*
 * Serializable holder for two int indexes; the array starts with length two.
 */
using System;
using UnityEngine;

namespace MG.Getoutofpool
{
    [Serializable]
    public class Pair
    {
        public int[] PairIndexes = new int[2];
    }
}
