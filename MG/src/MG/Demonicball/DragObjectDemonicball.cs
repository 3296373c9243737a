/*
 * Lets a draggable item be dropped into zones of a matching group, while the stage records which
 * item sits in which zone. A pointer press starts a drag that resets the item to its default
 * views, and CheckBehavior runs when the drag ends. It either places the item in the first free
 * matching zone it overlaps, swaps it with a wrongly placed item, or returns it to its recorded
 * zone. UpdateState then positions the item from the stage's record and turns its input off once
 * the stage reports its zone holds the correct object. Init must run first, because every other
 * method uses the stage it stores.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Localization;
using UnityEngine.EventSystems;
using Spine.Unity;
using Spine;
using TMPro;

namespace MG.Demonicball
{
    public class DragObjectDemonicball : DragObjectBase
    {
        [SerializeField] private GameObject[] _defaultViews;
        [SerializeField] private GameObject[] _inZoneViews;
        [SerializeField] private MgDemonicballStage.DragDropGroup _dragDropGroup;
        [SerializeField] private LocalizedString _titleName;

        [SerializeField] private AudioClip _startDragSound;
        [SerializeField] private AudioClip _endDragSound;

        public MgDemonicballStage.DragDropGroup DragDropGroup => _dragDropGroup;

        private MgDemonicballStage _mmgDemonicballStage;
        /// <summary>
        /// Local position captured in Init; UpdateState restores it whenever the stage records no
        /// zone for this item.
        /// </summary>
        private Vector3 defaultLocalPosition;
        private Image[] _images;
        private Collider2D[] _colliders;

        public void Init(MgDemonicballStage mmgDemonicballStage)
        {
            _mmgDemonicballStage = mmgDemonicballStage;

            defaultLocalPosition = transform.localPosition;

            // Inactive children are included so UpdateState can switch input on or off for every
            // image and collider, even hidden views.
            _images = GetComponentsInChildren<Image>(true);
            _colliders = GetComponentsInChildren<Collider2D>(true);
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            StartDrag();
        }

        public void StartDrag()
        {
            if (_startDragSound != null) AudioSystem.Instance.PlayEffectSound(_startDragSound);

            // The stage is told about this item with a null zone before it refreshes its slots, so
            // the refresh happens while the item is being picked up.
            _mmgDemonicballStage.SetDragObjectOnDropZone(this, null, true);

            _mmgDemonicballStage.UpdateSlots();

            foreach (var iteratedGameObject in _defaultViews) iteratedGameObject.SetActive(true);
            foreach (var iteratedGameObject in _inZoneViews) iteratedGameObject.SetActive(false);

            BaseDragNDrop.StartDrag(this, 0);

            // Moving to the last sibling draws the dragged item above the other UI children.
            transform.SetAsLastSibling();
        }

        /// <summary>
        /// Runs when the drag ends. Intersections are checked in order, so the first matching zone
        /// that accepts the item wins and the loop stops there.
        /// </summary>
        public override void CheckBehavior()
        {
            if (_endDragSound != null) AudioSystem.Instance.PlayEffectSound(_endDragSound);

            bool isFind = false;
            bool isReplace = false;

            for (int i = 0; i < _intersections.Count; i++)
            {
                DropZoneDemonicball dropZoneDemonicball = _intersections[i].GetComponent<DropZoneDemonicball>();
                // Zones of a different group are ignored, as are intersections with no
                // DropZoneDemonicball.
                if (dropZoneDemonicball && dropZoneDemonicball.DragDropGroup == DragDropGroup)
                {
                    if (_mmgDemonicballStage.IsDropZoneFree(dropZoneDemonicball))
                    {
                        _mmgDemonicballStage.RemoveDragObjectFromCurrentDropZone(this);
                        _mmgDemonicballStage.SetDragObjectOnDropZone(this, dropZoneDemonicball, false);
                        isFind = true;
                        break;
                    }
                    else
                    {
                        // An occupied zone is taken over only when the stage reports its occupant
                        // is not the correct one. A correctly filled zone is skipped, and the loop
                        // tries the next intersection.
                        if (!_mmgDemonicballStage.IsDropZoneFree(dropZoneDemonicball) && !_mmgDemonicballStage.IsDropZoneHaveCorrectObject(dropZoneDemonicball))
                        {
                            DragObjectDemonicball anotherDragObject = _mmgDemonicballStage.GetDragObjectForDropZone(dropZoneDemonicball);
                            DropZoneDemonicball currentDropZoneDemonicball = _mmgDemonicballStage.GetDropZoneForDragObject(this);
                            // If this item already occupies the zone, nothing changes and the loop
                            // moves on.
                            if (anotherDragObject != this)
                            {
                                // The two items exchange places: this one goes to the target zone,
                                // and the displaced one goes to this item's current zone, which
                                // may be null.
                                _mmgDemonicballStage.SetDragObjectOnDropZone(this, dropZoneDemonicball, true);
                                _mmgDemonicballStage.SetDragObjectOnDropZone(anotherDragObject, currentDropZoneDemonicball, true);

                                // Input stays locked for one short timer tick. After that, the
                                // displaced item starts its own drag, so it is the one following
                                // the pointer next.
                                LockController.Instance.Lock(this);
                                ProgramAnimationsManager.StartTimer(0.001f, () =>
                                {
                                    LockController.Instance.UnLock(this);
                                    anotherDragObject.StartDrag();
                                });

                                isFind = true;
                                isReplace = true;
                                break;
                            }
                        }
                    }
                }
            }

            // When no zone accepted the item, it is put back into the zone the stage still records
            // for it. With no recorded zone, nothing is set here.
            if (!isFind)
            {
                DropZoneDemonicball lastDropZoneDemonicball = _mmgDemonicballStage.GetDropZoneForDragObject(this);
                if (lastDropZoneDemonicball != null) _mmgDemonicballStage.SetDragObjectOnDropZone(this, lastDropZoneDemonicball, false);
            }

            // After a swap, only the slots and this item are refreshed, because the displaced item
            // is now being dragged. Otherwise the whole game field is updated.
            if (isReplace)
            {
                _mmgDemonicballStage.UpdateSlots();
                UpdateState();
            }
            else
            {
                _mmgDemonicballStage.UpdateGameField();
            }
        }

        /// <summary>
        /// Syncs position, views and input with the stage's record. For example, with a recorded
        /// zone the item snaps to that zone's world position and shows its in-zone views; with none
        /// it returns to defaultLocalPosition and shows its default views.
        /// </summary>
        public void UpdateState()
        {
            DropZoneDemonicball currentDropZoneDemonicball = _mmgDemonicballStage.GetDropZoneForDragObject(this);

            if (currentDropZoneDemonicball != null)
            {
                transform.position = currentDropZoneDemonicball.transform.position;

                foreach (var iteratedGameObject in _defaultViews) iteratedGameObject.SetActive(false);
                foreach (var iteratedGameObject in _inZoneViews) iteratedGameObject.SetActive(true);
            }
            else
            {
                transform.localPosition = defaultLocalPosition;

                foreach (var iteratedGameObject in _defaultViews) iteratedGameObject.SetActive(true);
                foreach (var iteratedGameObject in _inZoneViews) iteratedGameObject.SetActive(false);
            }

            // This is called with a null zone too, so the result for an unplaced item depends on
            // how the stage answers for null.
            if (_mmgDemonicballStage.IsDropZoneHaveCorrectObject(currentDropZoneDemonicball))
            {
                foreach (var iteratedCollider2D in _colliders) iteratedCollider2D.enabled = false;
                foreach (var iteratedImage in _images) iteratedImage.raycastTarget = false;
            }
            else
            {
                foreach (var iteratedCollider2D in _colliders) iteratedCollider2D.enabled = true;
                foreach (var iteratedImage in _images) iteratedImage.raycastTarget = true;
            }
        }

        /// <summary>
        /// Returns the literal "None" when no localized title is assigned.
        /// </summary>
        public string GetTitleName()
        {
            if (!_titleName.IsEmpty)
            {
                return _titleName.GetLocalizedString();
            }
            return "None";
        }
    }
}
