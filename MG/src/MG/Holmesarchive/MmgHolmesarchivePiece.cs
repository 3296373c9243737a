/*
 * Makes a UI image draggable and lets MmgHolmesarchiveStage judge where it lands. A pointer press
 * starts one drag, moves the piece onto the stage's DragLayer and runs a drag coroutine that
 * follows the pointer with the cursor hidden. On release, HandlePieceDrop decides the outcome. An
 * accepted piece stays put and stops taking raycasts; a rejected one tweens back and returns to
 * its original slot. Init must run before any pointer event, because every handler uses the fields
 * it fills.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MG.Holmesarchive
{
    public class MmgHolmesarchivePiece : MonoBehaviour, IPointerDownHandler
    {
        private MmgHolmesarchiveStage _mgManager;
        private Image _image;
        private Coroutine _dragCoroutine;
        private Vector2 _startCoords;
        private Vector2 _winCoords;
        private bool _isDragging;
        private int _siblingIndex;
        private Transform _initialParent;
        private PointerEnterHandler _peh;
        private AudioClip _startDragAudio;

        private const float FLY_BACK_DURATION = 0.1f;

        /// <summary>
        /// Captures the start position in the initial parent's local space, plus the parent and the
        /// sibling index, so that a rejected drop can restore the piece to the same place in the
        /// hierarchy.
        /// </summary>
        public void Init(Vector2 winCoords, MmgHolmesarchiveStage mgManager, AudioClip startDragAudio)
        {
            _mgManager = mgManager;
            _image = GetComponent<Image>();
            _startCoords = transform.localPosition;
            _winCoords = winCoords;
            _initialParent = transform.parent;
            _siblingIndex = transform.GetSiblingIndex();
            _peh = GetComponent<PointerEnterHandler>();
            _startDragAudio = startDragAudio;
            _isDragging = false;
        }

        public void SetRaycast(bool newValue)
        {
            _image.raycastTarget = newValue;
        }

        public void SetPosition(bool isWin)
        {
            transform.localPosition = isWin ? _winCoords : _startCoords;
        }

        public void SetInitialParent()
        {
            transform.SetParent(_initialParent);
            transform.SetSiblingIndex(_siblingIndex);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (_isDragging == false)
            {
                _isDragging = true;
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_startDragAudio);
                StartDragging();
            }
        }

        private void StartDragging()
        {
            _image.maskable = false;
            _peh.enabled = false;
            // With maskable off and the piece reparented to DragLayer, it is drawn outside any
            // mask of its original container while it moves.
            transform.SetParent(_mgManager.DragLayer);
            _dragCoroutine = StartCoroutine(DragDropHelpMethods.DragCoroutine(UpdateObjectPosition, CheckStopDrag));
        }

        private void UpdateObjectPosition(DRAGTYPE dragType)
        {
            Cursor.visible = false;
            transform.position = DragDropHelpMethods.GetPointerPosition();
        }

        private void CheckStopDrag(DRAGTYPE dragType)
        {
            // The drag coroutine is stopped before the drop is judged, so no further position
            // updates arrive during the fly-back.
            StopCoroutine(_dragCoroutine);
            if (_mgManager.HandlePieceDrop(transform))
            {
                SetRaycast(false);
                StopDragging();
            }
            else
            {
                LockController.Instance.Lock(this);
                // _startCoords is local to _initialParent, so TransformPoint converts it to the
                // world position DOMove needs while the piece still sits under DragLayer. The lock
                // holds until the 0.1-second fly-back ends and the piece is back in its slot.
                transform.DOMove(_initialParent.TransformPoint(_startCoords), FLY_BACK_DURATION).OnComplete(() =>
                {
                    SetInitialParent();
                    StopDragging();
                    LockController.Instance.UnLock(this);
                });
            }
        }

        private void StopDragging()
        {
            _dragCoroutine = null;
            _isDragging = false;
            _image.maskable = true;
            Cursor.visible = true;
            _peh.enabled = true;
        }
    }
}
