using System.Collections.Generic;
using UnityEngine;

namespace Raldator.MergeDice
{
    /// <summary>
    /// The grid together with the tiles on it; a tile is looked up by the world position of its cell.
    /// </summary>
    public interface IGameBoard : IGameGrid, IGameTileFactory
    {
        IEnumerable<GameTile> GameTiles { get; }
        bool TryGetGameTile(Vector2 position, out GameTile gameTile);
    }
}
