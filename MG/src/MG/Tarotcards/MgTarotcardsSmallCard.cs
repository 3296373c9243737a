/*
 * A small card hidden under a cap image, which fades out to open and fades in to close, with a
 * switch that turns clicks on its own Image on or off.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace MG.Tarotcards
{
    public class MgTarotcardsSmallCard : MonoBehaviour
    {
        [SerializeField] private int _bigCardSpriteIndex;
        [SerializeField] private Image _cap;

        private Image _image;

        public int BigCardSpriteIndex
        {
            get => _bigCardSpriteIndex;
            private set => _bigCardSpriteIndex = value;
        }
        
        public void Init()
        {
            _image = GetComponent<Image>();
        }

        public void OpenCap(bool toOpen, float duration, Action callback = null, bool IsTweening = true)
        {
            // Opening means cap alpha 0 and closing means alpha 1; without tweening the alpha is
            // set at once and the callback is never called.
            var endValue = toOpen ? 0 : 1;

            if (IsTweening == true)
            {
                _cap.DOFade(endValue, duration).OnComplete(() => { callback?.Invoke(); });
            }
            else
            {
                _cap.color = new Color(1f, 1f, 1f, endValue);
            }
            
        }

        public void SwitchRaycast(bool newValue)
        {
            _image.raycastTarget = newValue;
        }
    }
}
