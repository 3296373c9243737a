/*
 * Checks the player's arrow clicks against the arrow sequence set up for each turn. Init
 * subscribes ArrowSelected to the InputController and must run before OnNewTurn or Reset, because
 * it creates _playerSequence. OnNewTurn stores the turn index and has AnswerCellChanger make one
 * cell per expected arrow. Each click is added to the player's sequence, shown in the next cell
 * and compared with the target. A mismatch clears the attempt. A full correct sequence ends the
 * turn after a short delay, or ends the game on the last turn.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace  DorvaFen.mg_sorcerersinterference.Scripts
{
    [Serializable]
    public class Turn
    {
        [SerializeField] private List<ArrowType> _turnSequence;
        public List<ArrowType> GetTurnSequence()
        {
            return _turnSequence;
        }      
    }

    [Serializable]
    public class AnswerSelectionController
    {
        [SerializeField] private List<Turn> _turns;
        [SerializeField] private List<ClickArrow> _arrows;
        [SerializeReference] private InputController _input;
        [SerializeField] private AnswerCellChanger _answerCellChanger;
        [SerializeField] private AudioClip _clickSound;
        [SerializeField] private AudioClip _wrongClickSound; 
        [SerializeField] private AudioClip _endOfTurnSound; 
        private List<ArrowType> _playerSequence;
        /// <summary>
        /// Used both as the highlight fade time and as the delay before EndTurn.
        /// </summary>
        private const float TWEEN_TIME = 0.1f;
        private int _currentTurn;
        public event Action EndOfAllTurns;
        /// <summary>
        /// Receives the index of the next turn, because EndTurn increments first.
        /// </summary>
        public event Action<int> EndOfTurn;
        public event Action<int> OnWrongChoice;
        public List<Turn> GetTurns()
        {
            return _turns;
        }
        public Turn GetTurn(int index)
        {
            return _turns[index];
        }
        public void Init()
        {
            _input.Init();
            _input.EndOfMove += ArrowSelected;
            _playerSequence = new List<ArrowType>();
        }
        public void OnNewTurn(int turn)
        {
            // Returns the previous turn's cells to the pool before new ones are taken.
            Reset();
            _currentTurn = turn;
            _answerCellChanger.CreateNewCells(_turns[_currentTurn]);
        }
        public void Reset()
        {
            _playerSequence.Clear();
            _answerCellChanger.DeactivateCells();
        }
        public void SetArrowHighlightState(bool state, ArrowType type)
        {
            // Every ArrowType passed in needs a matching ClickArrow; otherwise Find returns null
            // and the next line throws.
            ClickArrow arrow = _arrows.Find(x => x.ArrowType == type);
            // The plain image and the highlight are shown one at a time.
            arrow.Arrow.enabled = !state;
            if (state)
            {
                arrow.ArrowHighlight.gameObject.SetActive(true);
                arrow.ArrowHighlight.DOFade(1f, TWEEN_TIME);     
            }
            else
            {
                // The highlight object is only hidden in the tween's completion callback,
                // TWEEN_TIME later.
                arrow.ArrowHighlight.DOFade(1f, TWEEN_TIME)
                    .OnComplete(()=> 
                    {
                        arrow.ArrowHighlight.gameObject.SetActive(false);
                    });
            }
        }
        private void ArrowSelected(ArrowType type)
        {
            // Clicks are ignored once the sequence is full, for example while the delayed EndTurn
            // is pending.
            if (_playerSequence.Count >= _turns[_currentTurn].GetTurnSequence().Count) return;
           StaticInstance<AudioSystem>.Instance.PlayEffectSound(_clickSound, false, 1f, 1f);
            var target = _turns[_currentTurn].GetTurnSequence();
            _playerSequence.Add(type);
            // Count-1 is the position of the new arrow, so it lands in the matching cell.
            _answerCellChanger.SetAnswerArrow(type, _playerSequence.Count-1);
            // Each entry is checked against the target. For example, with target [Left, DownLeft]
            // and clicks Left then DownRight, i=1 fails, the attempt is cleared and the loop stops
            // because Count is now 0.
            for (int i = 0; i < _playerSequence.Count; i++)
            {
                if (_playerSequence[i] != target[i])
                {
                    _answerCellChanger.DeactivateCellAnswers();
                    _playerSequence.Clear();
                    StaticInstance<AudioSystem>.Instance.PlayEffectSound(_wrongClickSound, false, 1f, 1f);
                    OnWrongChoice?.Invoke(_currentTurn);
                }
            }

            // After a mismatch Count is 0, so this returns.
            if (_playerSequence.Count != target.Count) return;
           
           StaticInstance<AudioSystem>.Instance.PlayEffectSound(_endOfTurnSound, false, 1f, 1f);

           if (_currentTurn != _turns.Count - 1)
           {
                // The delay keeps the final arrow visible briefly before EndTurn returns the cells
                // to the pool.
                DOVirtual.DelayedCall(TWEEN_TIME, () => EndTurn());
           }
           else
           {
               EndOfAllTurns?.Invoke();
           }
        }


        private void EndTurn()
        {
            // Only the index advances and the cells are pooled here; the cells for the next turn
            // come from OnNewTurn.
            _currentTurn++;
            EndOfTurn?.Invoke(_currentTurn);
            _answerCellChanger.DeactivateCells();
        }
    }
}
