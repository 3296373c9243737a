/*
 * Wraps a SimplePool of card views whose factory instantiates a fresh copy of _cardPrefab. Init
 * must run before Pop or Push, and any later Init returns early so the views already pooled are
 * kept.
 */
using UnityEngine;
using Utilities;

namespace MG.MayorsCatEscaped
{
    public class MgMayorsCatEscapedCardsPool : MonoBehaviour
    {
        [SerializeField] private MgMayorsCatEscapedCardView _cardPrefab;

        private SimplePool<MgMayorsCatEscapedCardView> _cardsPool;
        private bool _isInitialized;
        
        public void Init()
        {
            if (_isInitialized)
            {
                return;
            }
            
            _cardsPool = new SimplePool<MgMayorsCatEscapedCardView>(() =>
            {
                return Instantiate(_cardPrefab);
            });

            _isInitialized = true;
        }

        public MgMayorsCatEscapedCardView Pop()
        {
            return _cardsPool.Pop();
        }

        public void Push(MgMayorsCatEscapedCardView view)
        {
            _cardsPool.Push(view);
        }
    }
}
