/*
 * Serializable per-turn settings shown in the Unity inspector: canvas group, health points,
 * skeleton animations.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DorvaFen.mg_fightwithghosts.Scripts
{
    [System.Serializable]
    public class Turn
    {
        public CanvasGroup CanvasGroup;
        public int HealthPoints;
        public List<SkeletonAnimations> SkeletonAnimations;
    }
}
