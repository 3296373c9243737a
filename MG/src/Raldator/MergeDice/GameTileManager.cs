using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Raldator.MergeDice
{
    /// <summary>
    /// Keeps the list of registered tiles. A tile that raises OnTileDestroyed removes itself from
    /// the list.
    /// </summary>
    public class GameTileManager : MonoBehaviour
    {
        public List<GameTile> GameTiles { get; } = new List<GameTile>();

        /// <summary>
        /// Registers the given game tile with the game board
        /// </summary>
        public void Register(GameTile gameTile)
        {
            // Registering the same tile twice adds it twice and subscribes the handler twice.
            gameTile.OnTileDestroyed += OnGameTileDestroy;

            GameTiles.Add(gameTile);
        }

        /// <summary>
        /// Deregisters the given game tile
        /// </summary>
        public void Deregister(GameTile gameTile)
        {
            gameTile.OnTileDestroyed -= OnGameTileDestroy;

            GameTiles.Remove(gameTile);
        }

        private void OnGameTileDestroy(GameTile gameTile)
        {
            Deregister(gameTile);
        }
    }
}
