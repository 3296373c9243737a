using System.Collections;
using System.Linq;
using Raldator.MergeDice.Events;
using Raldator.MergeDice.Operations;
using UnityEngine;

namespace Raldator.MergeDice
{
    /// <summary>
    /// The dice-merge mode: drag over at least GameRules.MinSelectionSize neighbouring dice of one
    /// level; on release the others fly into the last die, which levels up. Columns then fall, new
    /// dice drop in from above, and a board left without any merge is re-rolled.
    /// </summary>
    public class DiceGameMode : GameMode
    {
        [SerializeField] private GameBoard _gameBoard;
        [SerializeField] private SelectionLineRenderer _lineRenderer;

        private ISpawner _spawner;

        /// <summary>
        /// Deals a new board; tiles left from an earlier game are popped first.
        /// </summary>
        public override IEnumerator StartGame()
        {
            IsPlaying = true;
            _spawner = new DefaultGameBoardSpawner(_gameBoard);

            foreach (GameTile gameTile in _gameBoard.GameTiles.ToArray())
            {
                gameTile.Pop();
            }

            _spawner.Spawn();
            yield return null;
            yield return new RespawnTilesIfNoCombinations(_gameBoard, _spawner).Execute();
        }

        public override IEnumerator RunGame()
        {
            while (IsPlaying)
            {
                yield return new WaitForInput();

                var selection = new LineSelection(_lineRenderer);
                yield return new ProcessInput(_gameBoard, selection).Execute();
                selection.ClearLine();

                if (!IsPlaying || !new SelectionValidator(selection).IsValid)
                {
                    selection.Clear();
                    continue;
                }

                // Raised before the merge, so listeners still see the chained dice at their level.
                GameManager.Instance.TriggerEvent(GameEventType.SelectionEnd, selection);
                yield return Merge(selection);
                yield return new RespawnTilesIfNoCombinations(_gameBoard, _spawner).Execute();
            }
        }

        public override IEnumerator EndGame()
        {
            IsPlaying = false;
            yield break;
        }

        private IEnumerator Merge(Selection selection)
        {
            GameTile last = selection.GetLast();
            GameTile[] merged = selection.Selected.Where(gameTile => gameTile != last).ToArray();
            foreach (GameTile gameTile in merged)
            {
                MoveTo(gameTile, last.transform.position);
            }

            yield return new WaitForTileMovement(_gameBoard);

            selection.Clear();
            foreach (GameTile gameTile in merged)
            {
                gameTile.Pop();
            }

            last.GetComponent<LevelUpBehaviour>().LevelUp();

            // Popped tiles are gone at the end of the frame.
            yield return null;
            yield return Collapse();
        }

        /// <summary>
        /// Every tile falls onto the lowest free cell of its column; the cells left at the top get
        /// new tiles that fall in from above the grid.
        /// </summary>
        private IEnumerator Collapse()
        {
            for (int x = 0; x < _gameBoard.Width; x++)
            {
                int free = 0;
                for (int y = 0; y < _gameBoard.Height; y++)
                {
                    if (!_gameBoard.TryGetGameTile(_gameBoard.GetPosition(x, y), out GameTile gameTile))
                    {
                        continue;
                    }

                    if (y != free)
                    {
                        MoveTo(gameTile, _gameBoard.GetPosition(x, free));
                    }

                    free++;
                }

                for (int y = free; y < _gameBoard.Height; y++)
                {
                    GameTile gameTile = _gameBoard.Spawn(_gameBoard.GetPosition(x, y + _gameBoard.Height - free));
                    MoveTo(gameTile, _gameBoard.GetPosition(x, y));
                }
            }

            yield return new WaitForTileMovement(_gameBoard);
        }

        private static void MoveTo(GameTile gameTile, Vector3 target)
        {
            MoveToBehaviour mover = gameTile.GetComponent<MoveToBehaviour>();
            if (mover != null)
            {
                mover.MoveTo(target);
            }
            else
            {
                gameTile.transform.position = target;
            }
        }
    }
}
