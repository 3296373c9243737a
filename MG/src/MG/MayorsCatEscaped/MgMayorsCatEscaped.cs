/*
 * Runs a card showdown mini-game: the opponent shows a fixed row of cards, and the player clicks
 * cards in a hand to place them one by one on table slots facing that row. UpdateState rebuilds
 * both rows from pooled card views and the saved selection flags, and BeginStage slides and fades
 * them in. Each click records a flag and reports the state. Once as many cards are placed as the
 * opponent shows, the stage locks and StartCardsComparison pairs the i-th placed card with the
 * i-th opponent card, then runs the complete or fail steps. EndStage fades everything out and
 * returns every view to the pool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MG.Base;
using UnityEngine;

namespace MG.MayorsCatEscaped
{
    public class MgMayorsCatEscaped : AMgStageController<MgMayorsCatEscaped.State>
    {
        /// <summary>
        /// Local Y of the hand root while it is shown. PLAYER_HAND_HIDDEN_Y moves it off-screen
        /// below, and every show or hide tweens between these two values in 0.5 s.
        /// </summary>
        private const float PLAYER_HAND_DEFAULT_Y = -210f;
        private const float PLAYER_HAND_HIDDEN_Y = -600f;
        
        public class State : IMgStageState
        {
            /// <summary>
            /// One flag per hand slot, indexed like _playerHandSlots; true means that hand card
            /// lies on the table. UpdateState rebuilds the table from these flags, so a saved state
            /// restores the placed cards.
            /// </summary>
            public bool[] CardsInHandSelected;
        }

        [Header("Stage data")]
        [SerializeField] private int[] _opponentCardNominals;
        [SerializeField] private int[] _playerHandCardNominals;
        /// <summary>
        /// Hand indices that Skip clicks in this order. The click that brings the table count up to
        /// the opponent count starts the comparison.
        /// </summary>
        [SerializeField] private int[] _playerSkipCardsCombinaion;
        [SerializeField] private List<ActionStep> _stageCompleteSteps;
        [SerializeField] private List<ActionStep> _stageFailSteps;

        [Header("Mini-game settings")]
        [SerializeField] private MgMayorsCatEscapedCardsPool _cardsPool;
        [SerializeField] private CanvasGroup _opponentCardsGroup;
        [SerializeField] private CanvasGroup _playerCardsGroup;
        [SerializeField] private Transform _playerHandCardsRoot;
        /// <summary>
        /// Indexed by card value, not by slot.
        /// </summary>
        [SerializeField] private Sprite[] _cardNominalSprites;
        [SerializeField] private Transform[] _opponentCardSlots;
        /// <summary>
        /// Table slots for placed cards, filled in placement order starting from index 0.
        /// </summary>
        [SerializeField] private Transform[] _playerCardSlots;
        [SerializeField] private Transform[] _playerHandSlots;
        [SerializeField] private Color _correctCardColor;
        [SerializeField] private Color _wrongCardColor;
        /// <summary>
        /// Scale that a clicked card tweens to when it lands on a table slot. UpdateState, Skip and
        /// PushAllCardsToPool set cards back to scale one.
        /// </summary>
        [SerializeField] private float _cardScaleOnTable = 0.95f;
        
        /// <summary>
        /// Placed views in table-slot order; position i in this list pairs with opponent card i
        /// during the comparison.
        /// </summary>
        private List<MgMayorsCatEscapedCardView> _selectedCards;
        private List<MgMayorsCatEscapedCardView> _opponentCards;
        private List<MgMayorsCatEscapedCardView> _playerCards;
        /// <summary>
        /// Set only when a comparison ends in a win, and CheckWin returns it.
        /// </summary>
        private bool _stageCompleted;

        #region AMgStageController implementation

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed;

        /// <summary>
        /// Hides the hand below the screen and makes both card groups transparent, so that
        /// BeginStage can slide and fade them in. The pool's own guard keeps the same pool when
        /// Init is called again.
        /// </summary>
        public override void Init()
        {
            _cardsPool.Init();

            _opponentCards = new List<MgMayorsCatEscapedCardView>();
            _playerCards = new List<MgMayorsCatEscapedCardView>();
            _selectedCards = new List<MgMayorsCatEscapedCardView>();
            
            Vector3 handPosition = _playerHandCardsRoot.localPosition;
            handPosition.y = PLAYER_HAND_HIDDEN_Y;
            _playerHandCardsRoot.localPosition = handPosition;
            
            _opponentCardsGroup.alpha = 0;
            _playerCardsGroup.alpha = 0;
        }

        public override IMgStageState GetDefaultState()
        {
            return new State
            {
                CardsInHandSelected = new bool[_playerHandSlots.Length]
            };
        }

        /// <summary>
        /// Reuses the views already created for each index and pops new ones only when a list is
        /// too short, so repeated calls do not pile up views. Opponent views are parented only when
        /// first popped, while player views are parented again on every call because the selection
        /// may have changed.
        /// </summary>
        public override void UpdateState(State state)
        {
            _state = state;
            _selectedCards.Clear();
            
            for (int i = 0; i < _opponentCardNominals.Length; i++)
            {
                MgMayorsCatEscapedCardView view;
                
                if (_opponentCards.Count <= i)
                {
                    var slot = _opponentCardSlots[i];
                    view = _cardsPool.Pop();
                    view.transform.SetParent(slot);
                    view.transform.localPosition = Vector3.zero;
                    _opponentCards.Add(view);
                }
                else
                {
                    view = _opponentCards[i];
                }

                int nominal = _opponentCardNominals[i];
                Sprite sprite = _cardNominalSprites[nominal];
                
                view.Init(nominal, sprite, true);
            }
            
            // Surplus opponent views, left from a longer earlier row, go back to the pool, taken
            // from the end of the list.
            while (_opponentCards.Count > _opponentCardNominals.Length)
            {
                _cardsPool.Push(_opponentCards[_opponentCards.Count - 1]);
                _opponentCards.RemoveAt(_opponentCards.Count - 1);
            }

            for (int i = 0; i < _playerHandSlots.Length; i++)
            {
                MgMayorsCatEscapedCardView cardView;

                if (_playerCards.Count <= i)
                {
                    cardView = _cardsPool.Pop();
                    // The click handler is attached only when a view is first popped.
                    // PushAllCardsToPool detaches it, so a reused view never carries two handlers.
                    cardView.OnClick += OnPlayerCardClick;
                    _playerCards.Add(cardView);
                }
                else
                {
                    cardView = _playerCards[i];
                }

                if (_state.CardsInHandSelected[i])
                {
                    // Selected cards fill table slots in hand-index order. With flags {false,
                    // true, true}, hand card 1 goes to table slot 0 and hand card 2 to table slot
                    // 1.
                    Transform position = _playerCardSlots[_selectedCards.Count];
                    cardView.transform.SetParent(position);
                    _selectedCards.Add(cardView);
                }
                else
                {
                    Transform position = _playerHandSlots[i];
                    cardView.transform.SetParent(position);
                }

                // The local transform is reset after parenting, so every card snaps onto its slot
                // with no animation, and even a table card goes back to scale one.
                cardView.transform.localPosition = Vector3.zero;
                cardView.transform.localRotation = Quaternion.identity;
                cardView.transform.localScale = Vector3.one;
                
                int nominal = _playerHandCardNominals[i];
                Sprite sprite = _cardNominalSprites[nominal];
                
                cardView.Init(nominal, sprite, false);
            }
        }

        public override void BeginStage(Action onComplete)
        {
            // The base receives null so that onComplete runs only after the reveal tween ends.
            base.BeginStage(null);
            SetVisibleForReset(true, () =>
            {
                onComplete?.Invoke();
                
                // When a restored state already fills every table slot, no further click comes to
                // start the comparison, so it is started here once the cards are visible.
                if (_selectedCards.Count == _opponentCards.Count)
                {
                    LockController.Instance.Lock(this);
                    StartCardsComparison();
                }
            });
        }

        /// <summary>
        /// The hand move and the two fades all run over the same 0.5 s because Join attaches them
        /// to the first step. onComplete runs after all three end.
        /// </summary>
        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            Sequence sequence = DOTween.Sequence();
            sequence.Append(_playerHandCardsRoot.DOLocalMoveY(isVisible ? PLAYER_HAND_DEFAULT_Y : PLAYER_HAND_HIDDEN_Y, 0.5f));

            float endAlpha = isVisible ? 1 : 0;
            sequence.Join(_opponentCardsGroup.DOFade(endAlpha, 0.5f));
            sequence.Join(_playerCardsGroup.DOFade(endAlpha, 0.5f));

            if (onComplete != null)
            {
                sequence.AppendCallback(onComplete.Invoke);
            }
        }

        /// <summary>
        /// Only the groups fade. The cards go back to the pool and the base EndStage runs from the
        /// callback, after the fade has finished.
        /// </summary>
        public override void EndStage(Action onComplete)
        {
            Sequence sequence = DOTween.Sequence();
            sequence.Join(_opponentCardsGroup.DOFade(0, 0.5f));
            sequence.Join(_playerCardsGroup.DOFade(0, 0.5f));
            
            sequence.AppendCallback(() =>
            {
                PushAllCardsToPool();
                base.EndStage(onComplete);
            });
        }

        public override bool CheckWin()
        {
            return _stageCompleted;
        }

        /// <summary>
        /// Sends any placed cards back to the hand and clears their flags, then replays the stored
        /// combination as clicks 0.15 s apart, so the normal click path places the cards and starts
        /// the comparison. The 0.5 s waits match the tween lengths, so the cards move while the
        /// hand is off-screen.
        /// </summary>
        public override IEnumerator Skip(bool isChained)
        {
            if (_selectedCards.Count != 0)
            {
                _playerHandCardsRoot.DOLocalMoveY(PLAYER_HAND_HIDDEN_Y, 0.5f);
                _playerCardsGroup.DOFade(0, 0.5f);
                yield return new WaitForSeconds(0.5f);

                foreach (MgMayorsCatEscapedCardView view in _selectedCards)
                {
                    // A view's index in _playerCards equals its hand slot index, and that index is
                    // used to find both its flag and its hand slot.
                    int index = _playerCards.IndexOf(view);
                    _state.CardsInHandSelected[index] = false;
                    Transform position = _playerHandSlots[index];
                    view.transform.SetParent(position);
                    view.transform.localPosition = Vector3.zero;
                    view.transform.localRotation = Quaternion.identity;
                    view.transform.localScale = Vector3.one;
                }
                _selectedCards.Clear();
                _playerHandCardsRoot.DOLocalMoveY(PLAYER_HAND_DEFAULT_Y, 0.5f);
                _playerCardsGroup.DOFade(1, 0.5f);
                yield return new WaitForSeconds(0.5f);
            }
            foreach (int sequenceNumber in _playerSkipCardsCombinaion)
            {
                OnPlayerCardClick(_playerCards[sequenceNumber]);
                yield return new WaitForSeconds(0.15f);
            }
        }

        #endregion
        
        /// <summary>
        /// Places the clicked card on the next free table slot, whose index is the current table
        /// count, so the first click uses slot 0. SetParent keeps the world position, so the tween
        /// moves the card from its hand spot to the slot origin while it scales to
        /// _cardScaleOnTable.
        /// </summary>
        private void OnPlayerCardClick(MgMayorsCatEscapedCardView card)
        {
            int cardIndex = _playerCards.IndexOf(card);
            int slotIndex = _selectedCards.Count;

            Transform slot = _playerCardSlots[slotIndex];
            card.transform.SetParent(slot);
            _selectedCards.Add(card);

            _state.CardsInHandSelected[cardIndex] = true;

            Sequence sequence = DOTween.Sequence();
            sequence.Append(card.transform.DOLocalMove(Vector3.zero, 0.5f));
            sequence.Join(card.transform.DOLocalRotateQuaternion(Quaternion.identity, 0.5f));
            sequence.Join(card.transform.DOScale(_cardScaleOnTable, 0.5f));

            // The count is checked before the tween, so the final click takes the lock at once.
            // The comparison waits for the tween, so the last card has landed first.
            bool needStartComparison = _selectedCards.Count == _opponentCards.Count;
            if (needStartComparison)
            {
                LockController.Instance.Lock(this);
            }
            
            sequence.OnComplete(() =>
            {
                // The state is reported only after the card has landed.
                OnStateUpdate?.Invoke(_state);
                if (needStartComparison)
                {
                    StartCardsComparison();
                }
            });
        }

        /// <summary>
        /// Hides the hand, then tints each placed card. A card wins only when its value is strictly
        /// greater than the opponent card at the same position, so 5 against 3 wins and 4 against 4
        /// loses. A single losing pair loses the stage.
        /// </summary>
        private void StartCardsComparison()
        {
            Sequence sequence = DOTween.Sequence();
            sequence.Append(_playerHandCardsRoot.DOLocalMoveY(PLAYER_HAND_HIDDEN_Y, 0.5f));
            
            bool isWin = true;
            
            for (int i = 0; i < _selectedCards.Count; i++)
            {
                var card = _selectedCards[i];
                int opponentCardNominal = _opponentCardNominals[i];
                bool isCardWin = _playerHandCardNominals[_playerCards.IndexOf(card)] > opponentCardNominal;
                if (!isCardWin)
                {
                    isWin = false;
                }
                
                sequence.Join(card.SetHighlighted(isCardWin ? _correctCardColor : _wrongCardColor));
            }

            if (isWin)
            {
                float flipTime = 0.5f;
                // On a win the opponent cards flip in turn at 0.5 s, 0.75 s, 1.0 s and so on from
                // the start of the sequence, so the first flip begins just as the hand finishes
                // hiding.
                foreach (var card in _opponentCards)
                {
                    sequence.Insert(flipTime, card.FlipCard());
                    flipTime += 0.25f;
                }
            }

            // After all tints and flips, a 1.5 s pause passes, both groups fade out, and then the
            // complete or fail steps run. The lock taken before the comparison is released only
            // when those steps finish.
            sequence.OnComplete(() =>
            {
                Sequence showdownFinishedSequence = DOTween.Sequence();
                showdownFinishedSequence.AppendInterval(1.5f);

                showdownFinishedSequence.Append(_opponentCardsGroup.DOFade(0, 0.5f));
                showdownFinishedSequence.Join(_playerCardsGroup.DOFade(0, 0.5f));

                showdownFinishedSequence.AppendCallback(() =>
                {
                if (isWin)
                {
                    _stageCompleted = true;
                    
                    Executor.Execute(_stageCompleteSteps, null, () =>
                    {
                        LockController.Instance.UnLock(this);
                        OnStageCompleted?.Invoke();
                    });
                }
                else
                {
                    Executor.Execute(_stageFailSteps, null, () =>
                    {
                        LockController.Instance.UnLock(this);
                        OnStageFailed?.Invoke();
                    });
                }
                });
            });
        }

        /// <summary>
        /// Scale is reset because table cards keep _cardScaleOnTable. The lists are cleared, so the
        /// next UpdateState pops fresh views and attaches their handlers again.
        /// </summary>
        private void PushAllCardsToPool()
        {
            foreach (var card in _opponentCards)
            {
                _cardsPool.Push(card);
                card.transform.localScale = Vector3.one;
            }

            foreach (var card in _playerCards)
            {
                card.OnClick -= OnPlayerCardClick;
                _cardsPool.Push(card);
                card.transform.localScale = Vector3.one;
            }

            _opponentCards.Clear();
            _playerCards.Clear();
            _selectedCards.Clear();
        }
    }
}
