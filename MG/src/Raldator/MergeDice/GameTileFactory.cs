using System.Collections.Generic;
using UnityEngine;

namespace Raldator.MergeDice
{
    /// <summary>
    /// Spawns tiles under _parent (this object when unset) and registers each with the game's
    /// GameTileManager. Without a prefab given, one is picked at random from the prefab list.
    /// </summary>
    public class GameTileFactory : AbstractGameTileFactory
    {
        [SerializeField] private Transform _parent;
        [SerializeField] private List<GameTile> _tilePrefabs = new List<GameTile>();

        public void SetTilePrefabs(List<GameTile> tilePrefabs)
        {
            _tilePrefabs = tilePrefabs;
        }

        public override GameTile Spawn(GameTile prefab, Vector3 position)
        {
            GameTile gameTile = Instantiate(prefab, position, Quaternion.identity, _parent != null ? _parent : transform);
            GameManager.Instance.GameTileManager.Register(gameTile);
            return gameTile;
        }

        public override GameTile Spawn(Vector3 position)
        {
            return Spawn(_tilePrefabs[Random.Range(0, _tilePrefabs.Count)], position);
        }
    }
}
