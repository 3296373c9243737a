/*
 * Grid point whose neighbours are paired by index: _dots[i] lies in direction _directions[i], and
 * a direction not listed yields null.
 */
using System;
using UnityEngine;

namespace MG.Safebreaking {
    public class MmgSafebreakingDot : MonoBehaviour {
        [SerializeField] private Direction[] _directions;
        [SerializeField] private MmgSafebreakingDot[] _dots;

        public MmgSafebreakingDot CanBeMovedToDirection(Direction direction) {
            var index = Array.IndexOf(_directions, direction);
            if (index != -1)
                return _dots[index];
            return null;
        }
    }
}
