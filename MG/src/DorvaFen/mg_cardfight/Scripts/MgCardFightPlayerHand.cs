/*
 * The player's hand, driven by dragging. Init and AddCard give each card a focus object and
 * subscribe to its drag start and drag end. Drag start disables the pointer on every hand card and
 * remembers the card's place. It also straightens the card's rotation. Drag end locks input and
 * looks for a zone the card is above. If one is found, the card is placed on that zone's player
 * base, leaves the hand and the manager's list, and OnCardPlaced fires. Otherwise the card tweens
 * back to its remembered place before input is unlocked.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace DorvaFen.mg_cardfight.Scripts
{
    public class MgCardFightPlayerHand : MgCardFightHand
    {
        /// <summary>
        /// Set at drag start; ReturnCard uses it, so a drag end has to follow a drag start for the
        /// same card.
        /// </summary>
        private MgCardFightCard _currentCard;
        private Vector3 _defaultCardPlace;
        private Quaternion _defaultCardRotation;

        public int GetCardsCount => _cards.Count;

        public override void Init(MgCardFightBattleManager battleManager, List<CardSettings> cardSettings,
            MgCardFightCard cardPrefab, List<Sprite> cards)
        {
            base.Init(battleManager, cardSettings, cardPrefab, cards);

            foreach (var card in _cards)
            {
                card.SetFocusObject();
                card.OnBeginMouseDrag += SetCurrentCard;
                card.OnEndMouseDrag += CheckCardPlacement;
            }
        }

        public override void AddCard(MgCardFightCard card)
        {
            base.AddCard(card);
            card.OnBeginMouseDrag += SetCurrentCard;
            card.OnEndMouseDrag += CheckCardPlacement;
            card.SetFocusObject();
        }

        protected override void CheckCardPlacement(MgCardFightCard card)
        {
            // The lock keyed by this hand is held until the card lands on a zone or the return
            // tween finishes.
            LockController.Instance.Lock(this);

            var aboveBaseZone = _battleManager.GetBaseZones.Find(x => x.IsAboveZone);
            if (aboveBaseZone)
            {
                card.transform.SetParent(aboveBaseZone.transform);
                card.transform.localPosition = aboveBaseZone.GetPlayerBase.localPosition;

                aboveBaseZone.AddNewCardToZone(card);
                RemoveCard(card);

                // Realigns only after removal, so the remaining cards close the gap left by the
                // placed card.
                AlignCards();
                LockController.Instance.UnLock(this);
                base.CheckCardPlacement(card);

                // The placed card is no longer in _cards, so only the cards left in the hand get
                // their pointer back.
                foreach (var handCard in _cards)
                {
                    handCard.SetPointerState(true);
                }
            }
            else
            {
                ReturnCard();
            }
        }

        private void SetCurrentCard(MgCardFightCard card)
        {
            // Disables the pointer on every card while one is dragged; ReturnCard or a successful
            // placement turns it back on.
            foreach (var handCard in _cards)
            {
                handCard.SetPointerState(false);
            }
            
            _defaultCardPlace = card.transform.position;
            _defaultCardRotation = card.transform.rotation;
            _currentCard = card;
            // The card is held upright while dragged; the fan rotation was saved just above for
            // ReturnCard.
            _currentCard.transform.rotation = Quaternion.identity;
        }

        protected override void RemoveCard(MgCardFightCard card)
        {
            base.RemoveCard(card);
            _battleManager.RemovePlayerHandCardSetting(card.CardSettings);
        }

        private void ReturnCard()
        {
            // The card's own return handling runs first, then the position and rotation tweens.
            _currentCard.ReturnCard();
            _currentCard.transform.DOMove(_defaultCardPlace, TWEEN_TIME);
            _currentCard.transform.DOLocalRotateQuaternion(_defaultCardRotation, TWEEN_TIME).OnComplete(() =>
            {
                foreach (var handCard in _cards)
                {
                    handCard.SetPointerState(true);
                }

                // Unlocks only when the rotation tween ends, so no new drag starts while the card
                // is still moving back.
                LockController.Instance.UnLock(this);
            });
        }
    }
}
