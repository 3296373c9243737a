/*
 * Two tile-pair checks. GridDistanceValidator accepts tiles no farther apart than one diagonal
 * cell step. LevelValidator accepts tiles that both implement ICanLevelUp and share the same
 * CurrentLevel.
 */
using UnityEngine;

namespace Raldator.MergeDice
{
    public struct GridDistanceValidator : IConnectionValidator
    {
        private float maxDistance;

        public GridDistanceValidator(IGameGrid grid)
        {
            // This is the diagonal of one cell, e.g. a CellSize of 100 gives about 141.42.
            maxDistance = Mathf.Sqrt(2 * grid.CellSize * grid.CellSize);
        }

        public bool IsValid(GameTile first, GameTile second)
        {
            float dist = Vector2.Distance(first.transform.position, second.transform.position);

            // Approximately tolerates float error when the tiles sit exactly one diagonal apart.
            if (dist < maxDistance || Mathf.Approximately(maxDistance, dist))
            {
                return true;
            }

            return false;
        }
    }

    public struct LevelValidator : IConnectionValidator
    {
        public bool IsValid(GameTile first, GameTile second)
        {
            if (first is ICanLevelUp firstTile)
            {
                if(second is ICanLevelUp secondTile)
                {
                    return firstTile.CurrentLevel == secondTile.CurrentLevel;
                }
            }

            return false;
        }
    }
}
