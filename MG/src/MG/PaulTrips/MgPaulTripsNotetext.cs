/*
 * A note line that reports its index through OnNoteTextClick, grows to 1.1 scale on hover, and can
 * be shown or hidden, struck through, or circled. The strike and the circle are Images whose fill
 * amount is set or tweened. Each visual change comes in two forms: an animated one that holds a
 * LockController lock until the tween ends, and an instant one. Both forms call onComplete. Init
 * must run first, since it caches the TextMeshPro, the CanvasGroup and the tween duration that all
 * other methods use.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MG.PaulTrips
{
    public class MgPaulTripsNotetext : MonoBehaviour, IPointerDownHandler, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField]
        private Image _strikeLine;
        [SerializeField]
        private Image _selectCircle;

        private TextMeshProUGUI _textMeshPro;
        private CanvasGroup _canvasGroup;
        private float _tweenDuration;
        private int _id;

        public TextMeshProUGUI TextMeshPro => _textMeshPro;

        public event Action<int> OnNoteTextClick;

        public void Init(int id, float tweenDuration)
        {
            _id = id;
            _textMeshPro = GetComponent<TextMeshProUGUI>();
            _canvasGroup = GetComponent<CanvasGroup>();
            _tweenDuration = tweenDuration;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            OnNoteTextClick?.Invoke(_id);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            transform.DOScale(1.1f, _tweenDuration);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            transform.DOScale(1f, _tweenDuration);
        }

        /// <summary>
        /// The text is replaced only when the line becomes visible. Hiding fades out the whole
        /// group but keeps the old string, so TextMeshPro still returns it.
        /// </summary>
        public void SetText(string text, bool isTextVisible, bool isInteractable, bool isAnimated, Action onComplete = null)
        {
            // Clickability changes right away, not after the fade.
            _canvasGroup.blocksRaycasts = isInteractable;
            if (isTextVisible)
            {
                _textMeshPro.text = text;
            }
            if (isAnimated)
            {
                LockController.Instance.Lock(this);
                _canvasGroup.DOFade(isTextVisible ? 1f : 0f, _tweenDuration)
                    .OnComplete(() =>
                    {
                        LockController.Instance.UnLock(this);
                        onComplete?.Invoke();
                    });
            }
            else
            {
                _canvasGroup.alpha = isTextVisible ? 1 : 0;
                onComplete?.Invoke();
            }
        }

        public void StrikeText(bool toStrike, bool isInteractable, bool isAnimated, Action onComplete = null)
        {
            _canvasGroup.blocksRaycasts = isInteractable;
            if (isAnimated)
            {
                LockController.Instance.Lock(this);
                // The strike tweens from its current fill to 1 (fully drawn) or to 0 (removed).
                _strikeLine.DOFillAmount(toStrike ? 1f : 0f, _tweenDuration)
                    .OnComplete(() =>
                    {
                        LockController.Instance.UnLock(this);
                        onComplete?.Invoke();
                    });
            }
            else
            {
                _strikeLine.fillAmount = toStrike ? 1f : 0f;
                onComplete?.Invoke();
            }
        }

        /// <summary>
        /// Changes only whether clicks reach the line; text, strike and circle stay as they are.
        /// </summary>
        public void SetTextInteractable(bool isInteractable)
        {
            _canvasGroup.blocksRaycasts = isInteractable;
        }

        /// <summary>
        /// Unlike SetText and StrikeText, this never changes clickability.
        /// </summary>
        public void CircleText(bool toCircle, bool isAnimated, Action onComplete = null)
        {
            if (isAnimated)
            {
                LockController.Instance.Lock(this);
                _selectCircle.DOFillAmount(toCircle ? 1f : 0f, _tweenDuration)
                    .OnComplete(() =>
                    {
                        LockController.Instance.UnLock(this);
                        onComplete?.Invoke();
                    });
            }
            else
            {
                _selectCircle.fillAmount = toCircle ? 1f : 0f;
                onComplete?.Invoke();
            }
        }
    }
}
