/*
 * Keeps one pooled Cell for each arrow in the current turn's sequence and shows the player's
 * chosen arrows in those cells. CreateNewCells takes one cell from the pool per expected arrow.
 * SetAnswerArrow turns on the arrow of the cell at a given index and rotates it to the chosen
 * direction. DeactivateCellAnswers hides every arrow and clears its rotation, and DeactivateCells
 * also puts the cells back in the pool.
 */
using System.Collections.Generic;
using Utilities;
using UnityEngine;

namespace  DorvaFen.mg_sorcerersinterference.Scripts
{

    public class AnswerCellChanger : MonoBehaviour
    {
        [SerializeField] private Cell _cell;
        private Transform _lastArrowLocation;
        private SimplePool<Cell> _cellPool;
        private List<Cell> _currentCells;
        public AnswerCellChanger()
        {
            _currentCells = new List<Cell>();
            CreateCellPool();
        }
        public void CreateNewCells(Turn turn)
        {
            foreach (var unused in turn.GetTurnSequence())
            {
                Cell cell  = _cellPool.Pop();
                _currentCells.Add(cell);
                // A reused cell may still show an arrow from an earlier turn, so each cell is
                // hidden and unrotated before use.
                DeactivateCellAnswer(cell);
            }
        }
        public void DeactivateCells()
        {
            for (int i = _currentCells.Count - 1; i >= 0; i--)
            {
                _cellPool.Push(_currentCells[i]);
                DeactivateCellAnswer(_currentCells[i]);
            }
            _currentCells.Clear();
        }
        public void DeactivateCellAnswers()
        {
            foreach (var cell in _currentCells)
            {
                DeactivateCellAnswer(cell);
            }
        }
        public void SetAnswerArrow(ArrowType type, int currentChoice)
        {
            // currentChoice must be below the number of cells made for this turn.
            GameObject arrow = _currentCells[currentChoice].GetAnswerArrow();
            arrow.SetActive(true);
            // Rotate adds to the current rotation, so this relies on DeactivateCellAnswer having
            // reset it to identity; any other ArrowType leaves the arrow unrotated.
            switch (type)
            {
                case ArrowType.Left:
                    arrow.transform.Rotate(0, 0, 90f);
                    break;
                case ArrowType.DownLeft:
                    arrow.transform.Rotate(0, 0, 180f);
                    break;
                case ArrowType.DownRight:
                    arrow.transform.Rotate(0, 0, -90f);
                    break;
            }
        }
       
        private void DeactivateCellAnswer(Cell cell)
        {
            GameObject arrow = cell.GetAnswerArrow();
            arrow.SetActive(false);
            // Resetting here means the next SetAnswerArrow rotates from zero instead of stacking
            // turns.
            arrow.transform.rotation = Quaternion.identity;
        }
        private void CreateCellPool()
        {
            _cellPool = new SimplePool<Cell>(() => Instantiate(_cell, transform));
        }
    }
}
