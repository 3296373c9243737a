/*
 * Makes sure the board has at least one playable combination. If none exists, it hides the board,
 * pops every registered tile and spawns a new set. It repeats this until PossibleCombinations
 * finds a combination, then shows the board again.
 */
using System.Collections;

namespace Raldator.MergeDice.Operations
{
    public class RespawnTilesIfNoCombinations : IOperation
    {
        private GameBoard board;
        private ISpawner _spawner;

        private SelectableCounter _selectableCounter;

        public RespawnTilesIfNoCombinations(GameBoard gameBoard, ISpawner spawner)
        {
            board = gameBoard;
            _spawner = spawner;
            _selectableCounter = new SelectableCounter(board);
        }

        public IEnumerator Execute()
        {
            var result = PossibleCombinations.HasCombination(board, board, _selectableCounter);

            if (result)
            {
                yield break;
            }

            yield return board.SetVisible(false);

            while (!result)
            {
                RespawnTiles();

                // Each recheck happens only after a one-frame wait that follows a respawn.
                yield return null;

                result = PossibleCombinations.HasCombination(board, board, _selectableCounter);
            }

            yield return board.SetVisible(true);
        }

        private void RespawnTiles()
        {
            // Copies the registry to an array, so the loop is unaffected if popping a tile changes
            // GameTiles.
            var gameTiles = GameManager.Instance.GameTileManager.GameTiles.ToArray();

            foreach (var gameTile in gameTiles)
            {
                gameTile.Pop();
            }

            _spawner.Spawn();
        }
    }
}
