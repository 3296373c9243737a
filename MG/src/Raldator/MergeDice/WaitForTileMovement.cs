/*
 * Suspends a coroutine while any tile on the given board is still moving, rechecking through
 * GameBoardMovement each time Unity polls keepWaiting.
 */
using UnityEngine;

namespace Raldator.MergeDice
{
    public class WaitForTileMovement : CustomYieldInstruction
    {
        private GameBoardMovement boardMovement;

        public WaitForTileMovement(IGameBoard gameBoard)
        {
            boardMovement = new GameBoardMovement(gameBoard);
        }

        public override bool keepWaiting
        {
            get
            {
                return boardMovement.IsAnyGameTileMoving();
            }
        }
    }
}
