/*
 * Measures, by flood fill, the group of same-level tiles connected to a tile through any of its
 * eight neighbouring cells. Count starts the fill and AddToSelection records a tile and probes
 * every direction. TrySelect looks up the cell one CellSize away and recurses when LevelValidator
 * accepts the pair.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Raldator.MergeDice
{
    public class SelectableCounter
    {
        private GameBoard _gameBoard;
        private IConnectionValidator connectionValidator;

        private Vector2[] directions;

        public SelectableCounter(GameBoard gameBoard)
        {
            _gameBoard = gameBoard;
            connectionValidator = new LevelValidator();

            directions = new[]
            {
                    Vector2.up,
                    Vector2.up + Vector2.right,
                    Vector2.right,
                    Vector2.down + Vector2.right,
                    Vector2.down,
                    Vector2.down + Vector2.left,
                    Vector2.left,
                    Vector2.up + Vector2.left,
                };

}

        /// <summary>
        /// Returns 0 for a null or destroyed tile; otherwise the total includes the tile itself,
        /// e.g. three equal-level dice in a row give 3.
        /// </summary>
        public int Count(GameTile gameTile)
        {
            List<GameTile> selectables = new List<GameTile>();

            if(gameTile != null && !gameTile.IsDestroyed)
            {
                AddToSelection(selectables, gameTile);
            }
           
            return selectables.Count;
        }

        public void AddToSelection(List<GameTile> result, GameTile gameTile)
        {
            // Already-visited tiles stop the recursion, so each tile is counted once and cycles
            // end.
            if (result.Contains(gameTile))
                return;

            result.Add(gameTile);
            // The collider stays off until all eight directions are probed, including the nested
            // calls they trigger.
            gameTile.DisableCollider();

            foreach (var direction in directions)
            {
                TrySelect(result, gameTile, direction);
            }

            gameTile.EnableCollider();
        }

        public void TrySelect(List<GameTile> result, GameTile gameTile, Vector2 direction)
        {
            // Diagonal directions are not normalized, so their offset reaches the diagonal cell,
            // about 1.41 cell sizes away.
            var pos = (Vector2)gameTile.transform.position + direction * _gameBoard.CellSize;

            if (_gameBoard.TryGetGameTile(pos, out GameTile other))
            {
                if (connectionValidator.IsValid(gameTile, other))
                {
                    AddToSelection(result, other);
                }
            }
        }
    }
}
