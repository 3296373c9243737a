/*
 * Base class for a hand of cards. Init instantiates one card per settings entry under this
 * transform, picks its sprite by SpriteIndex, and then fans the cards out. AlignCards tweens the
 * cards into an arc. Card i gets an angle of _angle times i, shifted by half the spread. Its
 * rotation turns about z by that angle, and its offset along the rotated right axis grows with the
 * angle. Subclasses extend RemoveCard and CheckCardPlacement; the base CheckCardPlacement raises
 * OnCardPlaced.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace DorvaFen.mg_cardfight.Scripts
{
    public class MgCardFightHand : MonoBehaviour
    {
        [SerializeField] private float _offset = 8f;
        [SerializeField] private float _timeMove = 0.5f;
        [SerializeField] private float _angle = 6f;

        /// <summary>
        /// Raised by CheckCardPlacement after a card leaves the hand for a zone.
        /// </summary>
        public Action OnCardPlaced;
        protected const float TWEEN_TIME = 0.5f;

        public List<MgCardFightCard> _cards;
        protected MgCardFightBattleManager _battleManager;


        public virtual void Init(MgCardFightBattleManager battleManager, List<CardSettings> cardSettings,
            MgCardFightCard cardPrefab, List<Sprite> cards)
        {
            _battleManager = battleManager;
            _cards = new List<MgCardFightCard>();

            foreach (var settings in cardSettings)
            {
                var card = Instantiate(cardPrefab, transform);
                card.CardSettings.Value = settings.Value;
                card.SetImage(cards[settings.SpriteIndex]);
                // The card now holds the same settings object as the caller's list, so later
                // changes through card.CardSettings show up in that list too.
                card.CardSettings = settings;
                card.CardSettings.CardType = settings.CardType;
                
                _cards.Add(card);
            }

            AlignCards();
        }

        /// <summary>
        /// Kills each card's tween before destroying it. The list itself is not cleared; the next
        /// Init replaces it.
        /// </summary>
        public void DestroyAllCards()
        {
            foreach (var card in _cards)
            {
                card.KillTween();
                Destroy(card.gameObject);
            }
        }

        protected virtual void CheckCardPlacement(MgCardFightCard card)
        {
            OnCardPlaced?.Invoke();
        }

        public virtual void AddCard(MgCardFightCard card)
        {
            _cards.Add(card);
            AlignCards();
        }

        protected void AlignCards()
        {
            int cardCount = _cards.Count;
            if (cardCount == 0)
            {
                return;
            }

            // A single card is centered: only its x position is tweened, together with its
            // rotation.
            if (cardCount == 1)
            {
                _cards[0].transform.DOMoveX(transform.position.x, _timeMove);
                _cards[0].transform.DORotateQuaternion(transform.rotation, _timeMove);
                return;
            }

            // Example with 5 cards and _angle 6: offsetStart is 15, so the indices get angles of
            // -15, -9, -3, 3 and 9 degrees.
            float offsetStart = cardCount * _angle / 2f;
            for (int i = 0; i < _cards.Count; i++)
            {
                // Destroyed cards compare equal to null in Unity, so entries left in the list are
                // skipped.
                if (_cards[i] != null)
                {
                    GetPositionAtIndex(i, offsetStart, out var position, out var rotation);
                    _cards[i].transform.DOMove(position, _timeMove);
                    _cards[i].transform.DORotateQuaternion(rotation, _timeMove);
                }
            }
        }

        private void GetPositionAtIndex(int index, float offsetStart, out Vector3 position, out Quaternion rotation)
        {
            float currentAngle = _angle * index - offsetStart;

            // The negative angle tilts higher indices clockwise relative to the hand.
            rotation = transform.rotation * Quaternion.Euler(0f, 0f, -currentAngle);
            // The distance from the hand center is _offset times the angle: with _offset 8 and
            // angle -15, the card sits 120 units in the negative direction of the rotated right
            // axis.
            position = transform.position + rotation * transform.right * _offset * currentAngle;
        }

        protected virtual void RemoveCard(MgCardFightCard card) => _cards.Remove(card);
    }
}
