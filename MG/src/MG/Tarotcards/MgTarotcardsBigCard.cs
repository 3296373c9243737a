/*
 * Shows one sprite from an ordered list on an Image and changes it by fading out, swapping the
 * sprite and fading back in. SetNextSprite steps to the next sprite and ResetSprite returns to the
 * first; each calls back after both fades. Init must run first.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace MG.Tarotcards
{
    public class MgTarotcardsBigCard : MonoBehaviour
    {
        [SerializeField] private Sprite[] _sprites;
        private int _currentSpriteIndex;
        private Image _image;

        public void Init()
        {
            _image = GetComponent<Image>();
            _currentSpriteIndex = 0;
        }

        public void SetNextSprite(float duration, Action callback = null)
        {
            _image.DOFade(0, duration).OnComplete(() =>
            {
                SetSprite(_currentSpriteIndex + 1);
                _image.DOFade(1, duration).OnComplete(() =>
                {
                    callback?.Invoke();
                });
            });
        }

        public void SetSprite(int spriteIndex)
        {
            // Indices past the end clamp to the last sprite; e.g. with 4 sprites, index 5 shows
            // sprite 3.
            if (spriteIndex >= _sprites.Length)
            {
                spriteIndex = _sprites.Length - 1;
            }
            _image.sprite = _sprites[spriteIndex];
            _currentSpriteIndex = spriteIndex;
        }

        public void ResetSprite(float duration, Action callback = null)
        {
            _image.DOFade(0, duration).OnComplete(() =>
            {
                SetSprite(0);
                _image.DOFade(1, duration).OnComplete(() =>
                {
                    callback?.Invoke();
                });
            });
        }
    }
}
