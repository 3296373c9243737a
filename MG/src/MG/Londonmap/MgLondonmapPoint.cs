/*
 * Drives one clickable map point and its fan of choices. Clicking the point asks the shared
 * connector to toggle its choices. ShowChoices and HideChoices move the choices between the
 * point's centre and the resting positions recorded in Init, fade their group, and hold
 * LockController until the tween ends. Clicking a choice copies that choice's sprite onto the
 * point, closes the choices through the connector and reports the choice's index. Hovering fades
 * an extra image in and out unless the point is marked current.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MG.Londonmap
{
    [RequireComponent(typeof(Image))]
    public class MgLondonmapPoint : PointerEventsHandler
    {
        /// <summary>
        /// Raised with this point and the index of the clicked choice in _choices.
        /// </summary>
        public Action<MgLondonmapPoint, int> OnChoiceClicked;
        public Action<GameObject> OnEnter;
        public Action<GameObject> OnExit;
        public Action<GameObject> OnClick;

        [SerializeField] private Image _activeImage;
        [SerializeField] private Image _addImage;

        [SerializeField] private CanvasGroup _choicesCanvasGroup;

        [SerializeField] private MgLondonmapChoice[] _choices;

        /// <summary>
        /// Index of the choice that counts as correct for this point.
        /// </summary>
        [SerializeField] private int _winChoiceNum;

        /// <summary>
        /// Sprite of the active image as first seen; SetImage(-1) restores it.
        /// </summary>
        private Sprite _originalSprite;

        private MgLondonmapPointsConnector _pointsConnector;

        /// <summary>
        /// Resting positions recorded in Init; they are the spread-out end of the show and hide
        /// tweens.
        /// </summary>
        private Vector3[] _originalChoicesPosition;

        private Sequence _hideShowSequence;

        private AudioClip _clickSfx;

        /// <summary>
        /// While set, hovering leaves the extra image alone, so it stays as SetCurrentPoint left
        /// it.
        /// </summary>
        private bool _isCurrent = false;
        
        private float _hideShowTime = 0.3f;
        

        public int WinChoiceNum => _winChoiceNum;

        public void Init(MgLondonmapPointsConnector controller, AudioClip clickSfx)
        {
            _pointsConnector = controller;
            _clickSfx = clickSfx;

            _originalChoicesPosition = new Vector3[_choices.Length];
            for (var i = 0; i < _choices.Length; i++)
            {
                // Captured before any show or hide tween has moved the choices.
                _originalChoicesPosition[i] = _choices[i].transform.position;
            }

            _originalSprite = _activeImage.sprite;

            for (var i = 0; i < _choices.Length; i++)
            {
                _choices[i].OnMouseClick += ClickChoice;
            }
        }

        public override void OnPointerClick(PointerEventData eventData)
        {
            if (_clickSfx != null)
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_clickSfx);
            // The connector decides whether this click opens or closes the choices, depending on
            // whether this point already shows them.
            _pointsConnector.SetCurrentChoicesPoint(this);
            OnClick?.Invoke(gameObject);
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            OnEnter?.Invoke(gameObject);
            if (!_isCurrent)
            {
                var color = _addImage.color;
                // Alpha is reset to zero first, so every hover fade-in starts from fully
                // transparent.
                _addImage.color = new Color(color.r, color.g, color.b, 0f);
                _addImage.DOFade(1f, 0.2f);
            }
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            OnExit?.Invoke(gameObject);
            if (!_isCurrent)
            {
                var color = _addImage.color;
                _addImage.color = new Color(color.r, color.g, color.b, 1f);
                _addImage.DOFade(0f, 0.2f);
            }
        }

        public void SetActive(bool isActive)
        {
            // Turning raycasts off makes the point ignore pointer events while it stays visible.
            GetComponent<Image>().raycastTarget = isActive;
        }

        public void SetCurrentPoint(bool isCurrent)
        {
            // Fades to 1 or 0 regardless of hover, so a point marked current stays highlighted.
            _addImage.DOFade(isCurrent ? 1 : 0, 0.2f);
            _isCurrent = isCurrent;
        }

        private void ClickChoice(PointerEventsHandler handler)
        {
            if (_clickSfx != null)
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_clickSfx);
            var choice = handler.GetComponent<MgLondonmapChoice>();

            // Passing null hides the choices that are open and clears the connector's record of
            // them.
            _pointsConnector.SetCurrentChoicesPoint(null);

            // The id is the choice's position in _choices, e.g. 1 for the second choice.
            var id = Array.IndexOf(_choices, choice);
            SetImage(id);
            OnChoiceClicked?.Invoke(this, id);
        }

        public void SetImage(int id)
        {
            Sprite targetSprite;
            // -1 is the "no choice" value and restores the original sprite.
            if (id == -1)
            {
                targetSprite = _originalSprite;
            }
            else
            {
                targetSprite = _choices[id].GetComponent<Image>().sprite;
            }

            _activeImage.sprite = targetSprite;
        }

        public void ShowChoices()
        {
            // Held until the tween completes and released in OnComplete.
            LockController.Instance.Lock(this);
            _hideShowSequence = DOTween.Sequence();
            for (var i = 0; i < _choices.Length; i++)
            {
                var choice = _choices[i];
                // Each choice starts at the point's centre and moves out to its recorded position.
                choice.transform.position = transform.position;
                _hideShowSequence.Join(choice.transform.DOMove(_originalChoicesPosition[i], _hideShowTime));
            }

            _hideShowSequence.Join(_choicesCanvasGroup.DOFade(1f, _hideShowTime));
            _hideShowSequence.OnComplete(() =>
            {
                for (var i = 0; i < _choices.Length; i++)
                {
                    // Choices only become clickable once they have arrived.
                    _choices[i].GetComponent<Image>().raycastTarget = true;
                }

                LockController.Instance.UnLock(this);
            });
        }

        public void HideChoices()
        {
            LockController.Instance.Lock(this);
            _hideShowSequence = DOTween.Sequence();
            for (var i = 0; i < _choices.Length; i++)
            {
                var choice = _choices[i];
                // The reverse of ShowChoices: choices start at their resting positions and
                // collapse into the point.
                choice.transform.position = _originalChoicesPosition[i];
                _hideShowSequence.Join(choice.transform.DOMove(transform.position, _hideShowTime));
            }

            _hideShowSequence.Join(_choicesCanvasGroup.DOFade(0f, _hideShowTime));
            _hideShowSequence.OnComplete(() =>
            {
                for (var i = 0; i < _choices.Length; i++)
                {
                    // Raycasts are turned off only after the collapse finishes, so the choices
                    // stay clickable while it runs.
                    _choices[i].GetComponent<Image>().raycastTarget = false;
                }

                LockController.Instance.UnLock(this);
            });
        }
    }
}
