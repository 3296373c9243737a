using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Raldator.MergeDice
{
    /// <summary>
    /// The board: the grid's cells, the tiles the game manager has registered, found by raycasting
    /// at a cell's position, and new tiles from the factory.
    /// </summary>
    public class GameBoard : MonoBehaviour, IGameBoard
    {
        [SerializeField] private GameGrid _grid;
        [SerializeField] private AbstractGameTileFactory _tileFactory;
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private float _fadeDuration = 0.25f;

        public int Width => _grid.Width;
        public int Height => _grid.Height;
        public float CellSize => _grid.CellSize;
        public GraphicRaycaster Raycaster => _grid.Raycaster;

        public IEnumerable<GameTile> GameTiles => GameManager.Instance.GameTileManager.GameTiles;

        public Vector3 GetPosition(int x, int y)
        {
            return _grid.GetPosition(x, y);
        }

        public GameTile Spawn(Vector3 position)
        {
            return _tileFactory.Spawn(position);
        }

        public bool TryGetGameTile(Vector2 position, out GameTile gameTile)
        {
            return GameTileRaycast.Perform(Raycaster, position, Vector2.zero, 0f, out gameTile);
        }

        /// <summary>
        /// Fades the board in or out; the coroutine ends with the fade.
        /// </summary>
        public IEnumerator SetVisible(bool isVisible)
        {
            yield return _canvasGroup.DOFade(isVisible ? 1f : 0f, _fadeDuration).WaitForCompletion();
        }
    }
}
