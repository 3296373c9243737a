/*
 * Fades the configured images, TextMeshPro texts, canvas groups and sprite renderers with DOTween,
 * to fully opaque in Show mode or fully transparent in Hide mode. ShowEffect starts the tweens and
 * reports completion either after the animation time or immediately. SetLastState jumps straight
 * to the final alpha without tweening. The parameterised constructor leaves the sprite-renderer
 * array at its empty default.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utilities;

namespace HOSystem
{
    public class AdditionalHideEffectAlphaAnimation : AdditionalHideEffectBase
    {
        #region Structure

        public enum AlphaAnimationMode
        {
            Show,
            Hide
        }

        #endregion

        #region Variables

        [SerializeField] private AlphaAnimationMode _mode;
        /// <summary>
        /// When true, the completion callbacks wait for a ProgramAnimationsManager timer of
        /// _animationTime seconds. When false, they run immediately while the fades are still
        /// playing.
        /// </summary>
        [SerializeField] private bool _isWithLock = true;
        [SerializeField] private float _animationTime = .2f;
        [SerializeField] private Image[] _images = new Image[0];
        [SerializeField] private TextMeshProUGUI[] _texts = new TextMeshProUGUI[0];
        [SerializeField] private CanvasGroup[] _canvasGroups = new CanvasGroup[0];
        [SerializeField] private SpriteRenderer[] _spriteRenderers = new SpriteRenderer[0];

        #endregion


        public AdditionalHideEffectAlphaAnimation()
        {
        }

        public AdditionalHideEffectAlphaAnimation(AlphaAnimationMode mode, bool isWithLock, float animationTime,
            Image[] images, TextMeshProUGUI[] texts, CanvasGroup[] canvasGroups)
        {
            _mode = mode;
            _isWithLock = isWithLock;
            _animationTime = animationTime;
            _images = images;
            _texts = texts;
            _canvasGroups = canvasGroups;
        }

        public override void ShowEffect(Action endFunction, Action fullyEndFunction)
        {
            // Show targets alpha 1 and Hide targets alpha 0. With the default 0.2, each element
            // fades over 0.2 s from whatever alpha it currently has.
            var endAlpha = _mode == AlphaAnimationMode.Show ? 1f : 0f;
            foreach (var image in _images)
            {
                image.DOFade(endAlpha, _animationTime);
            }

            foreach (var text in _texts)
            {
                text.DOFade(endAlpha, _animationTime);
            }

            foreach (var canvasGroup in _canvasGroups)
            {
                canvasGroup.DOFade(endAlpha, _animationTime);
            }

            foreach (var spriteRenderer in _spriteRenderers)
            {
                spriteRenderer.DOFade(endAlpha, _animationTime);
            }

            // The timer only matches the tweens' length and does not observe them. Either way,
            // endFunction runs before fullyEndFunction.
            if (_isWithLock)
            {
                ProgramAnimationsManager.StartTimer(_animationTime,
                    () =>
                    {
                        endFunction?.Invoke();
                        fullyEndFunction?.Invoke();
                    });
            }
            else
            {
                endFunction?.Invoke();
                fullyEndFunction?.Invoke();
            }
        }

        /// <summary>
        /// Text colors are copied, edited and reassigned because Color is a struct, so setting .a
        /// on the property's value alone would change only a copy.
        /// </summary>
        public override void SetLastState()
        {
            var lastAlpha = _mode == AlphaAnimationMode.Show ? 1f : 0f;

            foreach (var image in _images)
            {
                Helpers.SetColor(image, RGBA.Alpha, lastAlpha);
            }

            foreach (var text in _texts)
            {
                var color = text.color;
                color.a = lastAlpha;
                text.color = color;
            }

            foreach (var canvasGroup in _canvasGroups)
            {
                canvasGroup.alpha = lastAlpha;
            }

            foreach (var spriteRenderer in _spriteRenderers)
            {
                Helpers.SetColor(spriteRenderer, RGBA.Alpha, lastAlpha);
            }
        }
    }
}
