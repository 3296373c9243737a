/*
 * A draggable piece of the Road2 puzzle. Pressing it starts a drag through BaseDragNDrop, and on
 * release CheckBehavior decides where it lands by asking the MmgRoad2Stage it was given in Init.
 * The stage owns all placement state, so the piece keeps no zone of its own: it places, swaps or
 * returns itself through stage calls and then redraws itself from that state in UpdateState. Init
 * must run before any drag or UpdateState, because both use the stage reference and the cached
 * child components.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MG.Road2
{
    public class DragObjectRoad2 : DragObjectBase
    {
        private MmgRoad2Stage _mmgRoad2Stage;

        [SerializeField] protected AudioClip _startDragSound;
        [SerializeField] private AudioClip _endDragSound;
        [SerializeField] private GameObject _frame;
        private Image[] _images;
        private Collider2D[] _colliders;

        public void Init(MmgRoad2Stage mmgRoad2Stage)
        {
            _mmgRoad2Stage = mmgRoad2Stage;
            // Passing true also collects components on inactive children, so UpdateState reaches
            // them even while they are hidden.
            _images = GetComponentsInChildren<Image>(true);
            _colliders = GetComponentsInChildren<Collider2D>(true);
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            StartDrag();
        }

        public void StartDrag()
        {
            if (_startDragSound != null)
            {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_startDragSound);
            }

            BaseDragNDrop.StartDrag(this, 0);
            // Moves the piece to the end of its parent's children so the UI draws it above the
            // other pieces while it is dragged.
            transform.SetAsLastSibling();
        }

        public override void CheckBehavior()
        {
            if (_endDragSound != null)
            {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_endDragSound);
            }

            bool isDropped = false;
            // Tries each overlapping object in order and stops at the first drop zone that accepts
            // the piece.
            for (int i = 0; i < _intersections.Count; i++)
            {
                DropZoneRoad2 dropZone = _intersections[i].GetComponent<DropZoneRoad2>();
                if (dropZone)
                {
                    // For an empty zone the piece leaves its old zone first; otherwise its index
                    // would sit in two slots and GetDropZoneForDragObject would report whichever
                    // comes first.
                    if (_mmgRoad2Stage.IsDragZoneFree(dropZone))
                    {
                        _mmgRoad2Stage.RemoveDragObjectFromCurrentDropZone(this);
                        _mmgRoad2Stage.SetDragObjectOnDropZone(this, dropZone);
                        isDropped = true;
                        break;
                    }

                    // A zone that holds its correct piece matches neither branch and is skipped; a
                    // zone that holds a wrong piece triggers a swap.
                    if (!_mmgRoad2Stage.IsDragZoneFree(dropZone) && !_mmgRoad2Stage.IsDragZoneHaveCorrectObject(dropZone))
                    {
                        DragObjectRoad2 anotherDragObject = _mmgRoad2Stage.GetDragObjectForDropZone(dropZone);
                        DropZoneRoad2 thisDropZone = _mmgRoad2Stage.GetDropZoneForDragObject(this);

                        if (anotherDragObject != this)
                        {
                            // The swap skips win checks in between: after the first call this
                            // piece's index sits in both zones, until the second call overwrites
                            // the old zone with the displaced piece.
                            _mmgRoad2Stage.SetDragObjectOnDropZone(this, dropZone, true);
                            _mmgRoad2Stage.SetDragObjectOnDropZone(anotherDragObject, thisDropZone, true);
                            // This piece stays locked until the timer callback runs, and then the
                            // displaced piece is picked up so the player goes on dragging it.
                            LockController.Instance.Lock(this);
                            ProgramAnimationsManager.StartTimer(0.001f, () =>
                            {
                                LockController.Instance.UnLock(this);
                                anotherDragObject.StartDrag();
                            });
                            isDropped = true;
                            break;
                        }
                    }

                }
            }

            // No zone accepted the drop, so the piece is written back to the zone it came from;
            // this write also runs the win check.
            if (!isDropped)
            {
                DropZoneRoad2 thisDropZone = _mmgRoad2Stage.GetDropZoneForDragObject(this);
                _mmgRoad2Stage.SetDragObjectOnDropZone(this, thisDropZone);
            }

            // Redraws this piece, then lets the stage refill empty panel slots with unplaced
            // pieces.
            UpdateState();
            _mmgRoad2Stage.UpdatePanel();
        }
        
        /// <summary>
        /// Shows the piece at its zone's position, or hides it when the state gives it no zone. A
        /// piece in its correct zone loses its frame, colliders and raycasts, so it can no longer
        /// be picked up; a piece anywhere else gets them back.
        /// </summary>
        public void UpdateState()
        {
            DropZoneRoad2 dropZone = _mmgRoad2Stage.GetDropZoneForDragObject(this);
            if (dropZone != null)
            {
                gameObject.SetActive(true);
                transform.position = dropZone.transform.position;
                if (_mmgRoad2Stage.IsDragZoneHaveCorrectObject(dropZone))
                {
                    if (_frame != null)
                    {
                        _frame.SetActive(false);
                    }

                    foreach (var collider in _colliders)
                    {
                        collider.enabled = false;
                    }

                    foreach (var image in _images)
                    {
                        image.raycastTarget = false;
                    }
                }
                else
                {
                    if (_frame != null)
                    {
                        _frame.SetActive(true);
                    }

                    foreach (var collider in _colliders)
                    {
                        collider.enabled = true;
                    }

                    foreach (var image in _images)
                    {
                        image.raycastTarget = true;
                    }
                }
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
    }
}
