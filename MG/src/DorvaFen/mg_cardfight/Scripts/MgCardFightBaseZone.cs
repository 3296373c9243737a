/*
 * Tracks one play zone in a card fight. It keeps the cards dropped into it, scores each new card
 * against the zone's current base value, and animates the resulting point labels toward score
 * positions. AddNewCardToZone turns a card into its placed form, records it and updates
 * PlayerPoint and EnemyPoint. MoveZonePoints later shows those points. Init must run before any
 * card is added, since it creates the card list.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace DorvaFen.mg_cardfight.Scripts
{
    /// <summary>
    /// Scoring state of a zone: BaseValue is the value of the last played card, and CheckPoints
    /// keeps each side's point at -1, 0 or +1. PlayedCardSettings must be non-null before
    /// AddNewCardToZone appends to it.
    /// </summary>
    [Serializable]
    public class BaseZoneInfo
    {
        public int BaseValue;
        public int PlayerPoint;
        public int EnemyPoint;
        public List<CardSettings> PlayedCardSettings;
    }
    public class MgCardFightBaseZone : PointerEventsHandler
    {
        /// <summary>
        /// Raised once per side on each MoveZonePoints call, so listeners get two calls: at once
        /// for a zero point, otherwise after that label finishes its flight.
        /// </summary>
        public event Action OnMoveZonePointsCompleted; 
        public BaseZoneInfo BaseZoneInfo;
        public bool IsAboveZone;
        
        [SerializeField]
        private Transform _playerBase;
        [SerializeField]
        private Transform _enemyBase;
        [SerializeField]
        private TextMeshProUGUI _playerPointText;
        [SerializeField]
        private TextMeshProUGUI _enemyPointText;
        [SerializeField]
        private Transform _tempParent;
        
        /// <summary>
        /// Needs at least one card in the zone; on an empty list the index is -1 and the List
        /// indexer throws.
        /// </summary>
        public CardType GetLastCardType
        {
            get
            {
                return _cards[_cards.Count - 1].CardSettings.CardType;
            }
        }

        public Transform GetPlayerBase => _playerBase;
        public Transform GetEnemyBase => _enemyBase;

        private List<MgCardFightCard> _cards;

        public void Init()
        {
            _cards = new List<MgCardFightCard>();
        }

        public void AddCard(MgCardFightCard card)
        {
            _cards.Add(card);
        }

        /// <summary>
        /// Destroys the card objects but leaves their entries in _cards; Init replaces the list.
        /// </summary>
        public void DestroyAllCards()
        {
            foreach (var card in _cards)
            {
                Destroy(card.gameObject);
            }
        }

        public void MoveZonePoints(Transform playerScore, Transform enemyScore, float tweenTime)
        {
            SetPointTextMovement(_playerPointText, BaseZoneInfo.PlayerPoint, playerScore, tweenTime);
            SetPointTextMovement(_enemyPointText, BaseZoneInfo.EnemyPoint, enemyScore, tweenTime);
        }

        /// <summary>
        /// SetToDefault runs first so that CountPoints sees PlayerDefault or EnemyDefault rather
        /// than Player.
        /// </summary>
        public void AddNewCardToZone(MgCardFightCard card)
        {
            card.SetToDefault();
            AddCard(card);
            BaseZoneInfo.PlayedCardSettings.Add(card.CardSettings);
            CountPoints(card);
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            IsAboveZone = true;
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            IsAboveZone = false;
        }

        /// <summary>
        /// A PlayerDefault card scores for the player and any other type for the enemy. The card's
        /// value then becomes the base that the next card is compared against.
        /// </summary>
        private void CountPoints(MgCardFightCard card)
        {
            if (card.CardSettings.CardType == CardType.PlayerDefault)
            {
                CheckPoints(card.CardSettings.Value, ref BaseZoneInfo.PlayerPoint, ref BaseZoneInfo.EnemyPoint);
            }
            else
            {
                CheckPoints(card.CardSettings.Value, ref BaseZoneInfo.EnemyPoint, ref BaseZoneInfo.PlayerPoint);
            }
            BaseZoneInfo.BaseValue = card.CardSettings.Value;
        }

        /// <summary>
        /// A lower card gives the playing side -1, an equal card 0 and a higher card +1. The other
        /// side is reset to 0 when it was -1 after a lower card, or +1 after an equal or higher
        /// one. Example: base 5, enemy at +1, player plays 7, so player becomes +1 and enemy drops
        /// to 0; a later enemy 3 makes enemy -1 and leaves player at +1.
        /// </summary>
        private void CheckPoints(int cardValue, ref int point, ref int otherPoint)
        {
            switch (cardValue.CompareTo(BaseZoneInfo.BaseValue))
            {
                case -1:
                    point = -1;
                    if (otherPoint == -1)
                    {
                        otherPoint = 0;
                    }

                    break;
                case 0:
                    point = 0;
                    if (otherPoint == 1)
                    {
                        otherPoint = 0;
                    }
                    break;
                case 1:
                    point = 1;
                    if (otherPoint == 1)
                    {
                        otherPoint = 0;
                    }
                    break;
            }
        }

        /// <summary>
        /// A zero point shows nothing and completes at once. Otherwise the label reads +1 in green
        /// or -1 in red and is moved under _tempParent. After 0.5 seconds it tweens to the score's
        /// world position, then it is hidden and put back under its saved parent at local zero.
        /// </summary>
        private void SetPointTextMovement(TextMeshProUGUI text, int point, Transform score, float tweenTime)
        {
            switch (point)
            {
                case 1:
                    text.text = $"+{point}";
                    text.color = Color.green;
                    break;
                case 0:
                    OnMoveZonePointsCompleted?.Invoke();
                    return;
                case -1:
                    text.text = point.ToString();
                    text.color = Color.red;
                    break;
            }
            
            text.gameObject.SetActive(true);
            var parent = text.transform.parent;
            text.transform.SetParent(_tempParent);
            
            DOVirtual.DelayedCall(0.5f, () =>
            {
                text.transform.DOMove(score.position, tweenTime).OnComplete(() =>
                {
                    text.gameObject.SetActive(false);
                    text.transform.SetParent(parent);
                    text.transform.localPosition = Vector3.zero;
                    
                    OnMoveZonePointsCompleted?.Invoke();
                });
            });
        }
    }  
}
