/*
 * A draggable UI puzzle piece: pressing it makes it follow the pointer, leaving the allowed area
 * snaps it back, and ending the drag reports whether it landed on its target. Init must run before
 * anything else, because it stores the target collider, the rotation and both rectangles, and
 * caches the Image that SetClickable uses. Subscribers to OnBeginDrag and OnEndDrag decide what
 * happens next, for example by calling Rotate or MoveToTarget. The rotation is kept in _angle as a
 * count of quarter turns, and EndDrag reads that count to judge a drop.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utilities;

namespace MG.Organizationformermember
{
    public class MmgOrganizationformermemberPuzzle : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler
    {
        public event Action<MmgOrganizationformermemberPuzzle> OnBeginDrag;
        public event Action<MmgOrganizationformermemberPuzzle, bool> OnEndDrag;

        private Image _selfImage;
        [SerializeField]
        private Image _focusImage;
        private RectTransform _avalibleRect;
        private RectTransform _rectToReturn;
        private bool _isInDrag;
        private Collider2D _targetCollider;
        private Coroutine _dragCoroutine;
        /// <summary>
        /// Number of quarter turns applied as a negative z rotation; only 0 allows a successful
        /// drop.
        /// </summary>
        private int _angle;

        public void Init(Collider2D target, int angle, Vector3 position, RectTransform avalibleRect, RectTransform rectToReturn)
        {
            _avalibleRect = avalibleRect;
            _rectToReturn = rectToReturn;
            _targetCollider = target;
            _angle = angle;
            // For example, angle 2 sets the z rotation to -180 degrees.
            transform.localEulerAngles = new Vector3(0f, 0f, -angle * 90);
            transform.localPosition = position;
            _selfImage = GetComponent<Image>();
        }

        public void SetClickable(bool isClickable)
        {
            _selfImage.raycastTarget = isClickable;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // A press during a drag is ignored; the drag stops only in EndDrag, which runs when
            // the pointer leaves _avalibleRect or when a caller invokes it.
            if (!_isInDrag)
            {
                BeginDrag();
            }
        }

        public void Rotate(int angle, Action onComplete, float time = 0.25f)
        {
            // _angle changes at once, before the tween ends, so an EndDrag during the turn already
            // uses the new value.
            _angle = angle;
            transform.DORotate(new Vector3(0, 0, -90 * angle), time).OnComplete(() =>
            {
                onComplete?.Invoke();
            });
        }

        public void MoveToTarget(bool isWin, Action onComplete, float time = 0.25f)
        {
            var seq = DOTween.Sequence();
            if (isWin)
            {
                // On a win the piece also turns back upright, always in 0.25 s whatever time is
                // passed.
                seq.Join(transform.DORotate(Vector3.zero, 0.25f));
            }
            seq.Join(transform.DOMove(_targetCollider.transform.position, time));
            seq.OnComplete(() =>
            {
                onComplete?.Invoke();
            });
        }

        private void BeginDrag()
        {
            if (_focusImage != null)
            {
                _focusImage.DOFade(0, 0.2f);
            }
            // Moving to the last sibling draws the dragged piece above its siblings.
            transform.SetAsLastSibling();
            _isInDrag = true;
            CursorManager.Instance.ShowCursor(CURSORTYPE.NULL);
            // The handle is kept so that EndDrag can stop this coroutine, which calls
            // UpdateDragPosition on each step.
            _dragCoroutine = StartCoroutine(DragDropHelpMethods.DragCoroutine(UpdateDragPosition, dragType: DRAGTYPE.LAZYDRAG));
            OnBeginDrag?.Invoke(this);
        }

        private void UpdateDragPosition(DRAGTYPE dragType)
        {
            transform.position = DragDropHelpMethods.GetPointerPosition();
            Cursor.visible = false;
            // A null _avalibleRect puts no limit on the drag; otherwise leaving it forces the drag
            // to end.
            if (_avalibleRect != null && !_avalibleRect.IsPointerInRect())
            {
                EndDrag(true);
            }
        }

        public void EndDrag(bool isForced = false)
        {
            _isInDrag = false;
            StopCoroutine(_dragCoroutine);
            CursorManager.Instance.ShowCursor(CURSORTYPE.DEFAULT);
            if (isForced && _rectToReturn != null)
            {
                // The lock is held for the 0.2 s snap-back and released when the move completes.
                LockController.Instance.Lock(this);
                var pos = _rectToReturn.GetClosestPointToRect(transform.position);
                transform.DOMove(pos, 0.2f).OnComplete(() =>
                {
                    LockController.Instance.UnLock(this);
                });
            }
            // A forced end never counts as a success. Otherwise the piece must sit inside the
            // target collider's bounds and be upright (_angle 0).
            var isInRect = _targetCollider.bounds.Contains(transform.position) && _angle == 0 && !isForced;
            OnEndDrag?.Invoke(this, isInRect);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (_focusImage != null && !_isInDrag)
            {
                _focusImage.DOFade(1f, 0.2f);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // The focus image fades out on exit even during a drag, while OnPointerEnter fades it
            // in only when no drag is running.
            if (_focusImage != null)
            {
                _focusImage.DOFade(0f, 0.2f);
            }
        }
    }
}
