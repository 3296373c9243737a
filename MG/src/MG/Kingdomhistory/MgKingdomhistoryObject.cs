/*
 * Makes a clickable object for the kingdom-history stage: a pointer-down reports its id to the
 * owning MgKingdomhistoryStage, and DOTween fades either its highlight image or its whole
 * CanvasGroup. Init must run before any other call, because it caches the CanvasGroup, the movable
 * first child and the highlight Image. Animated fades hold the shared LockController for the 0.3 s
 * tween and release it in OnComplete.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;

namespace MG.Kingdomhistory
{
    [RequireComponent(typeof(EmptyGraphic), typeof(CanvasGroup))]
    public class MgKingdomhistoryObject : MonoBehaviour, IPointerDownHandler
    {
        private const float TWEEN_TIME = 0.3f;

        private MgKingdomhistoryStage _mgManager;
        private int _id;
        
        private CanvasGroup _canvasGroup;

        private Transform _movableObj;
        public Transform MovableObj => _movableObj;

        private Image _highlightImage;
        
        public int Id => _id;

        public void Init(MgKingdomhistoryStage mgManager, int id)
        {
            _mgManager = mgManager;
            _id = id;
            _canvasGroup = GetComponent<CanvasGroup>();
            _movableObj = transform.GetChild(0);
            // Expects the highlight Image on the first child of the movable first child, so the
            // prefab hierarchy must keep that order.
            _highlightImage = transform.GetChild(0).GetChild(0).GetComponent<Image>();
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            _mgManager.OnObjectClick(_id);
        }

        public void SetRaycast(bool newValue) => _canvasGroup.blocksRaycasts = newValue;
        
        public void Highlight(float newAlphaValue, bool isAnimated)
        {
            if (!isAnimated)
            {
                // The instant path sets a white color with the given alpha and takes no lock,
                // since no tween runs.
                _highlightImage.color = new Color(1, 1, 1, newAlphaValue);
                return;
            }

            LockController.Instance.Lock(this);

            _highlightImage.DOFade(newAlphaValue, TWEEN_TIME)
                .OnComplete(() => LockController.Instance.UnLock(this));
        }

        public void AnimateAlpha(float newValue, Action onComplete = null)
        {
            LockController.Instance.Lock(this);
            // The optional onComplete runs only after the lock is released.
            _canvasGroup.DOFade(newValue, TWEEN_TIME).OnComplete(() =>
            {
                LockController.Instance.UnLock(this);
                onComplete?.Invoke();
            });
        }


    }
}
