/*
 * The enemy's turn. With an empty hand it asks the battle manager for a new card and does nothing
 * else. Otherwise it picks a zone and a card, and tweens the card to that zone's enemy base. When
 * the tween completes, the card is added to the zone, removed from the hand and from the manager's
 * enemy settings list, and the hand is realigned. The base CheckCardPlacement then raises
 * OnCardPlaced. _currentCard carries the chosen card from selection into the tween callback.
 */
using System.Linq;
using DG.Tweening;
using DorvaFen.mg_cardfight.Scripts;
using Utilities;

namespace DorvaFen.mg_cardfight.Scripts
{
    public class MgCardFightEnemyHand : MgCardFightHand
    {
        private MgCardFightCard _currentCard;

        public void EnemyMove()
        {
            if (_cards.Count == 0)
            {
                _battleManager.GetNewEnemyCard();
                return;
            }

            var zone = ChooseZoneAndCard();
            MoveCard(zone);
        }

        private void MoveCard(MgCardFightBaseZone zone)
        {
            // Matches the hand's rotation before reparenting. SetParent keeps the world transform,
            // so the card starts the move from where it sits.
            _currentCard.transform.rotation = transform.rotation;
            _currentCard.transform.SetParent(zone.transform);
            _currentCard.transform.DOMove(zone.GetEnemyBase.transform.position, TWEEN_TIME).OnComplete(() =>
            {
                zone.AddNewCardToZone(_currentCard);
                RemoveCard(_currentCard);
                AlignCards();
                // The base version raises OnCardPlaced, which marks the end of the enemy move.
                base.CheckCardPlacement(_currentCard);
            });
        }

        /// <summary>
        /// Example: zones that already hold played cards have bases 8 and 11, so the zone with base
        /// 8 is the target. With a hand of 5, 9 and 12 and a last card of PlayerDefault there, 9
        /// and 12 beat the base, and 12 goes to that zone. If the last card is of another type, no
        /// card qualifies. Then the highest card goes to a random zone without played cards, if one
        /// exists.
        /// </summary>
        private MgCardFightBaseZone ChooseZoneAndCard()
        {
            var enemyBaseZones = _battleManager.GetBaseZones.FindAll(x => x.BaseZoneInfo.PlayedCardSettings.Count > 0);

            MgCardFightBaseZone baseZoneWithMinValue = enemyBaseZones
                .OrderBy(x => x.BaseZoneInfo.BaseValue)
                .FirstOrDefault();

            // A lone card is played to the lowest-base occupied zone without any comparison.
            if (_cards.Count == 1)
            {
                _currentCard = _cards[0];
                return baseZoneWithMinValue;
            }

            var cardsWithHigherValue = _cards.FindAll(x =>
                x.CardSettings.Value > baseZoneWithMinValue.BaseZoneInfo.BaseValue &&
                baseZoneWithMinValue.GetLastCardType == CardType.PlayerDefault);

            // The default choice is the highest-value card in the hand.
            _currentCard = _cards
                .OrderBy(x => x.CardSettings.Value)
                .LastOrDefault();

            if (cardsWithHigherValue.Count == 0 && enemyBaseZones.Count != _battleManager.GetBaseZones.Count)
            {
                baseZoneWithMinValue = _battleManager.GetBaseZones.GetRandomElementExcept(enemyBaseZones);
            }
            else
            {
                if (cardsWithHigherValue.Count != 0)
                {
                    _currentCard = cardsWithHigherValue
                        .OrderBy(x => x.CardSettings.Value)
                        .LastOrDefault();
                }
            }

            return baseZoneWithMinValue;
        }

        protected override void RemoveCard(MgCardFightCard card)
        {
            base.RemoveCard(card);
            _battleManager.RemoveEnemyHandCardSetting(card.CardSettings);
        }
    }
}
