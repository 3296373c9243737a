/*
 * Checks the player's clicks against the ordered container sequence of the current turn. Init
 * subscribes to every container of every turn, and CheckContainerSelection uses _currentTurn, set
 * from outside, to pick the sequence to compare with. A click on the expected next container is
 * recorded and lit. Any other click shows the wrong light and keeps progress. When the recorded
 * count reaches the turn's correct-answers count, progress resets and EndOfTurn fires.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace DorvaFen.mg_unknownvillain.Scripts
{
    [Serializable]
    public class MgUnknownVillainSelectionController
    {
        private List<Turn> _turns;
        private int _currentTurn;

        public event Action EndOfTurn;

        private const float TWEEN_TIME = 0.5f;

        private int _lastPlayerSequenceIndex = 0;
        private List<MgUnknownVillainContainer> _playerSequence;

        public void SetCurrentTurn(int turn) => _currentTurn = turn;

        public void InitPlayerSequence()
        {
            // Clears the correct marks left by the previous sequence before starting fresh.
            if (_playerSequence != null)
            {
                foreach (var container in _playerSequence)
                {
                    container.SetCorrectState(false);
                }
            }

            _playerSequence = new();
            _lastPlayerSequenceIndex = 0;
        }

        public void SkipCurrentTurn()
        {
            var sequence = _turns[_currentTurn].GetTurnSequence();
            // Only the first GetCorrectAnswersCount containers are lit, so that count must not
            // exceed the sequence length.
            for (var i = 0; i < _turns[_currentTurn].GetCorrectAnswersCount(); i++)
                sequence[i].SetCorrectState(true);
            _lastPlayerSequenceIndex = 0;
            _playerSequence.Clear();
            
            // Here EndOfTurn is delayed by 0.5 s, while after a normal final click it fires at
            // once.
            DOVirtual.DelayedCall(TWEEN_TIME,
                () => { EndOfTurn?.Invoke(); });
        }

        public void Init(List<Turn> turns)
        {
            _turns = turns;
            foreach (var turn in _turns)
            {
                foreach (var container in turn.GetTurnSequence())
                {
                    container.OnMouseClick += CheckContainerSelection;
                }
            }
        }

        private void CheckContainerSelection(MgUnknownVillainContainer container)
        {
            var sequence = _turns[_currentTurn].GetTurnSequence();
            // Example: sequence A, B, C with a count of 2. Clicking B first shows the wrong light.
            // A and then B are accepted, and the turn ends on B.
            if (container == sequence[_lastPlayerSequenceIndex])
            {
                _playerSequence.Add(container);
                _lastPlayerSequenceIndex++;
                
                container.SetCorrectState(true);
            }
            else
                container.ActivateWrongLight();

            if (_playerSequence.Count != _turns[_currentTurn].GetCorrectAnswersCount()) return;
            
            _lastPlayerSequenceIndex = 0;
            _playerSequence.Clear();

            EndOfTurn?.Invoke();
        }
    }
}
