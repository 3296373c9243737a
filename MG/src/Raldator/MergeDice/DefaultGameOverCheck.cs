using UnityEngine;

namespace Raldator.MergeDice
{
    public class DefaultGameOverCheck : IGameOverCheck
    {
        private GameBoard gameBoard;
        private SelectableCounter selectableCounter;

        public DefaultGameOverCheck(GameBoard gameBoard)
        {
            this.gameBoard = gameBoard;
            // Built once and reused for every check.
            this.selectableCounter = new SelectableCounter(gameBoard);
        }

        /// <summary>
        /// True when no tile has a selectable group of the minimum size.
        /// </summary>
        public bool IsGameOver()
        {
            return !PossibleCombinations.HasCombination(gameBoard, gameBoard, selectableCounter);
        }
    }
}
