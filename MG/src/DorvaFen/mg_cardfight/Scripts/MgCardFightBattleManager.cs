/*
 * Runs a card duel between the player and an enemy hand: it deals cards from a deck list into the
 * two hands, rebuilds saved zone cards, and keeps the running scores. A hand's OnCardPlaced calls
 * CountAllZonesPoints, which locks input, adds every zone's pending points and starts each zone's
 * point animation. Each zone reports two completions to CheckZonesPointsMovedCount. When all of
 * them have arrived, it refreshes the score table and calls EndMove, which passes the turn. Init
 * must run first because it creates the subscriptions, and DisposeCardsAndSubscriptions removes
 * them.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DorvaFen.mg_cardfight.Scripts
{
    /// <summary>
    /// Value and sprite of one card plus who owns it; the same instance moves from deck to hand to
    /// zone.
    /// </summary>
    [Serializable]
    public class CardSettings
    {
        [HideInInspector]
        public int Value;
        [HideInInspector]
        public int SpriteIndex;
        [HideInInspector]
        public CardType CardType;
    }
    public class MgCardFightBattleManager : MonoBehaviour
    {
        /// <summary>
        /// Carries the player and enemy scores once per finished move: CheckWin raises it on a win,
        /// and EndMove raises it otherwise.
        /// </summary>
        public Action<int, int> OnMoveEnd;
        public Action OnCheckWin;
        public Action OnDeckEmpty;
        /// <summary>
        /// Raised after the settings have been taken out of the hand list, and carries the removed
        /// instance.
        /// </summary>
        public Action<CardSettings> OnPlayerCardSettingRemoved;
        public Action<CardSettings> OnEnemyCardSettingRemoved;
        
        [SerializeField]
        private MgCardFightCard _cardPrefab;
        [SerializeField]
        private List<Sprite> _cards;
        [SerializeField]
        private MgCardFightPlayerHand _playerHand;
        [SerializeField]
        private MgCardFightEnemyHand _enemyHand;
        [SerializeField]
        private List<MgCardFightBaseZone> _baseZones;
        [SerializeField]
        private PointerEventsHandler _deck;
        [SerializeField]
        private Image _deckAdd;
        [SerializeField]
        private Transform _deckSpawn;
        [SerializeField]
        private TextMeshProUGUI _playerScoreText;
        [SerializeField]
        private TextMeshProUGUI _enemyScoreText;
        [SerializeField]
        private AudioClip _getNewCardFromDeck;
        [SerializeField]
        private AudioClip _cardPlacement;
        [SerializeField]
        private AudioClip _enemyMove;
        /// <summary>
        /// Both the cap on cards held and the number of cards dealt when an empty hand is refilled.
        /// </summary>
        [SerializeField]
        private int _maxHandCardCount = 5;

        /// <summary>
        /// These are the running totals; each placement adds every zone's pending point again, not
        /// only the zone played.
        /// </summary>
        public int _playerScore { get; private set; }
        public int _enemyScore { get; private set; }
        /// <summary>
        /// Reaching this value with a &gt;= test ends the game for either side.
        /// </summary>
        private int _maxScore;

        /// <summary>
        /// The list given to Init is stored as it is, so each draw also removes an entry from the
        /// caller's list.
        /// </summary>
        private List<CardSettings> _deckCardSettings;

        public List<MgCardFightBaseZone> GetBaseZones => _baseZones; 
        
        public List<CardSettings> GetPlayerHandCardSettings => _playerHandCardSettings;
        public List<CardSettings> GetEnemyHandCardSettings => _enemyHandCardSettings;
        
        private List<CardSettings> _playerHandCardSettings;
        private List<CardSettings> _enemyHandCardSettings;

        private Move _currentMove;
        /// <summary>
        /// Set before a player draw and cleared when a drawn card lands in a hand, so a second deck
        /// click is ignored during the flight.
        /// </summary>
        private bool _isPickedCardMoving;
        private const float TWEEN_TIME = 1.2f;

        private PointerEnterHandler _deckPointer;
        /// <summary>
        /// Counts zone point completions in the current scoring round and returns to zero when the
        /// round ends.
        /// </summary>
        private int _zonesPointsMovedCount;
        
        public void Init(List<CardSettings> deckCardSettings, List<CardSettings> playerHandCardSettings, List<CardSettings> enemyHandCardSettings, List<BaseZoneInfo> baseZoneInfos, int playerScore, int enemyScore, int maxScore)
        {
            _maxScore = maxScore;
            _deckCardSettings = deckCardSettings;
            _playerHandCardSettings = playerHandCardSettings;
            _enemyHandCardSettings = enemyHandCardSettings;
            
            // Both hands share this manager, the card prefab and the sprite list, so card sprites
            // are looked up in one place.
            _playerHand.Init(this, _playerHandCardSettings, _cardPrefab, _cards);
            _enemyHand.Init(this, _enemyHandCardSettings, _cardPrefab, _cards);
            
            SetupBaseZones(baseZoneInfos);

            _playerScore = playerScore;
            _enemyScore = enemyScore;
            // This runs CheckWin, so a loaded game whose score already reaches _maxScore raises
            // the win events here.
            UpdateScoreTable();

            // These handlers are added on every Init, so each Init needs a matching
            // DisposeCardsAndSubscriptions, or one placement would be scored twice.
            _deck.OnMouseClick += GetNewPlayerCard;
            _playerHand.OnCardPlaced += CountAllZonesPoints;
            _enemyHand.OnCardPlaced += CountAllZonesPoints;
            // The turn always starts with the player, whatever the saved scores are.
            _currentMove = Move.Player;
            
            _deckPointer = _deck.GetComponent<PointerEnterHandler>();
        }

        /// <summary>
        /// Sets the player's score to the maximum and only refreshes the texts. CheckWin is not
        /// called, so no win events are raised here.
        /// </summary>
        public void SkipWin()
        {
            _playerScore = _maxScore;
            _playerScoreText.text = _playerScore.ToString();
            _enemyScoreText.text = _enemyScore.ToString();
        }
        
        public void DisposeCardsAndSubscriptions()
        {
            foreach (var baseZone in _baseZones)
            {
                baseZone.DestroyAllCards();
                baseZone.OnMoveZonePointsCompleted -= CheckZonesPointsMovedCount;
            }
            // Resetting here stops completions from an unfinished animation round from being
            // counted after the next Init.
            _zonesPointsMovedCount = 0;

            _playerHand.DestroyAllCards();
            _enemyHand.DestroyAllCards();

            _deck.OnMouseClick -= GetNewPlayerCard;
            _playerHand.OnCardPlaced -= CountAllZonesPoints;
            _enemyHand.OnCardPlaced -= CountAllZonesPoints;
        }

        public void RemovePlayerHandCardSetting(CardSettings cardSettings)
        {
            // List.Remove matches by reference, since CardSettings does not override equality. The
            // event fires even when nothing was removed.
            _playerHandCardSettings.Remove(cardSettings);
            OnPlayerCardSettingRemoved?.Invoke(cardSettings);
        }

        public void RemoveEnemyHandCardSetting(CardSettings cardSettings)
        {
            _enemyHandCardSettings.Remove(cardSettings);
            OnEnemyCardSettingRemoved?.Invoke(cardSettings);
        }

        public void GetNewEnemyCard()
        {
            // Passes EnemyMove as the completion, so the enemy acts again once the drawn card has
            // landed in its hand.
            GetNewCard(CardType.Enemy, _enemyHandCardSettings, _enemyHand, _enemyHand.EnemyMove);
        }
        
        private void SetupBaseZones(List<BaseZoneInfo> baseZoneInfos)
        {
            // Zone i takes baseZoneInfos[i], so the saved list must have at least as many entries
            // as _baseZones.
            for (var i = 0; i < _baseZones.Count; i++)
            {
                _baseZones[i].Init();
                _baseZones[i].BaseZoneInfo = baseZoneInfos[i];
                
                foreach (var cardSettings in _baseZones[i].BaseZoneInfo.PlayedCardSettings)
                {
                    // PlayerDefault cards return to the player base and every other type goes to
                    // the enemy base, which matches how CountPoints scores them.
                    if (cardSettings.CardType == CardType.PlayerDefault)
                    {
                        _baseZones[i].AddCard(CreateCard(cardSettings, _baseZones[i].GetPlayerBase.position,
                            _baseZones[i].transform));
                    }
                    else
                    {
                        _baseZones[i].AddCard(CreateCard(cardSettings, _baseZones[i].GetEnemyBase.position,
                            _baseZones[i].transform));
                    }
                }
                _baseZones[i].OnMoveZonePointsCompleted += CheckZonesPointsMovedCount;
            }
        }

        private void GetNewPlayerCard(PointerEventsHandler handler = null)
        {
            // Drawing is refused on the enemy's turn, with a full hand, or while a drawn card is
            // still flying.
            if (_currentMove == Move.Enemy || _playerHand.GetCardsCount == _maxHandCardCount || _isPickedCardMoving)
            {
                return;
            }

            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_getNewCardFromDeck, false, 1f, 1f);
            
            _isPickedCardMoving = true;
            // This lock is released by the UnLock calls in the draw completions below.
            LockController.Instance.Lock(this);
            // An empty hand is refilled with _maxHandCardCount cards at once; each draw unlocks on
            // completion.
            if (_playerHandCardSettings.Count == 0)
            {
                // All refill draws start in the same frame. Each one unlocks as it lands, and
                // draws beyond the deck's remaining cards do nothing.
                for (var i = 0; i < _maxHandCardCount; i++)
                {
                    GetNewCard(CardType.Player, _playerHandCardSettings, _playerHand, () =>
                    {
                        LockController.Instance.UnLock(this);
                    });
                }
                _deckAdd.gameObject.SetActive(false);
                // The hidden add image becomes the deck pointer's focus object, and EndMove clears
                // it when the hand is empty again.
                _deckPointer.FocusObject = _deckAdd.gameObject;
            }
            else
            {
                GetNewCard(CardType.Player, _playerHandCardSettings, _playerHand, () =>
                {
                    LockController.Instance.UnLock(this);
                });
            }
        }

        private void GetNewCard(CardType cardType, List<CardSettings> handSettings, MgCardFightHand hand, Action OnComplete = null)
        {
            // With an empty deck nothing is drawn and the onComplete callback never runs.
            if (_deckCardSettings.Count == 0)
            {
                OnDeckEmpty?.Invoke();
                return;
            }
            
            // Draws from the end of the list; the settings object is handed on, not copied, so
            // CardType changes are seen by the hand list too.
            var cardSettings = _deckCardSettings[^1];
            // The owner is set before CreateCard, so the new card object and the hand list both
            // see the same CardType.
            cardSettings.CardType = cardType;
            // Here _deckCardSettings[^1] is the same object as cardSettings, because the removal
            // only happens two lines below.
            var card = CreateCard(_deckCardSettings[^1], _deckSpawn.position, _deck.transform);
            handSettings.Add(cardSettings);
            _deckCardSettings.RemoveAt(_deckCardSettings.Count - 1);

            // After a half-second pause, the card is reparented to the hand and tweened to the
            // hand's local origin over TWEEN_TIME.
            DOVirtual.DelayedCall(0.5f, () =>
            {
                card.transform.SetParent(hand.transform);
                card.transform.rotation = hand.transform.rotation;
                card.transform.DOLocalMove(Vector3.zero, TWEEN_TIME).OnComplete(() =>
                {
                    // The card joins the hand only when it arrives, so the hand's card count
                    // excludes cards still in flight.
                    hand.AddCard(card);
                    _isPickedCardMoving = false;

                    OnComplete?.Invoke();
                });
            });
        }

        private MgCardFightCard CreateCard(CardSettings cardSettings, Vector3 basePosition, Transform baseParent)
        {
            var card = Instantiate(_cardPrefab, basePosition, Quaternion.identity, baseParent);
            // Overwritten two lines below when CardSettings is replaced by the shared instance.
            card.CardSettings.Value = cardSettings.Value;
            // SpriteIndex must be a valid index into the _cards sprite list.
            card.SetImage(_cards[cardSettings.SpriteIndex]);
            card.CardSettings = cardSettings;
            card.CardSettings.CardType = cardSettings.CardType;
            return card;
        }

        private void CountAllZonesPoints()
        {
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_cardPlacement, false, 1f, 1f);
            
            // Stays locked until all zone point texts have arrived and EndMove unlocks or passes
            // the turn.
            LockController.Instance.Lock(this);
            // Every zone adds its pending points, including -1 values, so a score can fall.
            // Example: zones with player points 1 and 0 and enemy points -1 and 1 change the
            // player by +1 and the enemy by 0.
            foreach (var baseZone in _baseZones)
            {
                _playerScore += baseZone.BaseZoneInfo.PlayerPoint;
                _enemyScore += baseZone.BaseZoneInfo.EnemyPoint;
                // Each zone raises two completions, including for zero points, and these drive
                // CheckZonesPointsMovedCount.
                baseZone.MoveZonePoints(_playerScoreText.transform, _enemyScoreText.transform, TWEEN_TIME);
            }
        }

        private void CheckZonesPointsMovedCount()
        {
            _zonesPointsMovedCount++;
            // Two completions per zone, one for each side, mark the end of the scoring animations.
            // Example: 3 zones need 6 calls.
            if (_zonesPointsMovedCount != _baseZones.Count * 2)
            {
                return;
            }
            // The counter is reset before EndMove, because EndMove can start an enemy move that
            // begins a new counting round.
            _zonesPointsMovedCount = 0;
            
            UpdateScoreTable();
            EndMove();
        }

        private void UpdateScoreTable()
        {
            _playerScoreText.text = _playerScore.ToString();
            _enemyScoreText.text = _enemyScore.ToString();
            CheckWin();
        }

        private void EndMove()
        {
            // On a win the turn does not pass and the lock is released; UpdateScoreTable has
            // already run the win handlers.
            if (_playerScore >= _maxScore || _enemyScore >= _maxScore)
            {
                LockController.Instance.UnLock(this);
                return;
            }
            
            OnMoveEnd?.Invoke(_playerScore, _enemyScore);
            
            // After the player's move the enemy plays while input stays locked. The enemy's
            // placement then returns here and gives the turn back to the player.
            if (_currentMove == Move.Player)
            {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_enemyMove, false, 1f, 1f);
                _currentMove = Move.Enemy;
                LockController.Instance.Lock(this);
                _enemyHand.EnemyMove();
            }
            else
            {
                _currentMove = Move.Player;
                LockController.Instance.UnLock(this);

                // When the player has no cards, the deck is reshown so a click refills the hand.
                if (_playerHandCardSettings.Count == 0)
                {
                    _deckPointer.FocusObject = null;
                    // Restores full opacity on the deck image before showing it again.
                    var color = _deckAdd.color;
                    color.a = 1f;
                    _deckAdd.color = color;
                    _deckAdd.gameObject.SetActive(true);
                }
            }
        }
        
        private bool CheckWin()
        {
            // Either side reaching _maxScore ends the game; the player is checked first but both
            // fire the same events.
            if (_playerScore >= _maxScore || _enemyScore >= _maxScore)
            {
                // OnMoveEnd is raised before OnCheckWin, so listeners receive the final scores
                // before the win is handled.
                OnMoveEnd?.Invoke(_playerScore, _enemyScore);
                OnCheckWin?.Invoke();
                return true;
            }

            return false;
        }
    }
}
