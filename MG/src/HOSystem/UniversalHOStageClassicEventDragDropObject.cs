/*
 * Lets the player drag this object onto the drop zone of any linked drag-drop event. It returns
 * the object to its starting place after every drop, and then either completes the matched event
 * or records a miss. Each drag-drop event registers itself through Init, so one object can serve
 * several events. The drag runs in three steps: OnPointerDown saves the transform and hands the
 * object to DraggableObjectsController, the controller can move it through SetPosition, and
 * StopDrag resolves the drop. UpdateInput and the completion methods depend on the completion
 * state of the registered events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace HOSystem
{
    public class UniversalHOStageClassicEventDragDropObject : AUniversalHOLockedObject, DraggableObjectBase, IPointerDownHandler
    {
        /// <summary>
        /// When set, the object takes the drag scale and Z rotation below for the length of the
        /// drag, and StopDrag restores the saved values.
        /// </summary>
        [SerializeField] private bool _isChangeScaleAndRotationWhileDrag;
        [SerializeField] private Vector3 _whileDragLocalScale = new Vector3(1, 1, 1);
        [SerializeField] private float _whileDragLocalRotation;

        /// <summary>
        /// These are hidden for the length of a drag and shown again in StopDrag.
        /// </summary>
        [SerializeField] private GameObject[] _disableWhileDraggingObjects;

        [Header("Sounds")]
        [SerializeField] private AudioClip _startDragSound;
        [SerializeField] private AudioClip _wrongDropSound;
        [SerializeField] private AudioClip _correctDropSound;
        [SerializeField] protected AdditionalHideEffectsList _completeEffectsList = new AdditionalHideEffectsList();

        /// <summary>
        /// Events that share this object, filled by Init in the order they register; a drop
        /// completes only the first one whose zone it overlaps.
        /// </summary>
        private List<UniversalHOStageClassicEventDragDrop> _universalHOStageClassicEventDragDrops = new List<UniversalHOStageClassicEventDragDrop>();

        /// <summary>
        /// Captured on pointer down so that StopDrag can put the object back exactly where it was.
        /// </summary>
        private Transform _startParent;
        private Vector3 _startLocalPosition;
        private Vector3 _startLocalScale;
        private Quaternion _startLocalRotation;

        private CanvasGroup _canvasGroup;
        private Collider2D[] _colliders;

        /// <summary>
        /// Adds to the list on each call, so calling it twice for one event leaves a duplicate
        /// entry; the component lookups are simply repeated.
        /// </summary>
        public void Init(UniversalHOStageClassicEventDragDrop universalHOStageClassicEventDragDrop)
        {
            _universalHOStageClassicEventDragDrops.Add(universalHOStageClassicEventDragDrop);

            _canvasGroup = GetComponent<CanvasGroup>();
            _colliders = GetComponentsInChildren<Collider2D>(true);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // A second pointer down during an active drag, on this or another object, is ignored,
            // so the saved start transform is never overwritten mid-drag.
            if (!DraggableObjectsController.IsDraggingNow) {
                _startParent = transform.parent;
                _startLocalPosition = transform.localPosition;
                _startLocalScale = transform.localScale;
                _startLocalRotation = transform.localRotation;

                // The object leaves its own hierarchy and moves under the item panel's parent; the
                // saved parent is what lets StopDrag undo this.
                transform.SetParent(HOManager.Instance.ItemPanel.transform.parent);
                if (_isChangeScaleAndRotationWhileDrag) {
                    transform.localScale = _whileDragLocalScale;
                    transform.localRotation = Quaternion.Euler(
                        transform.localRotation.x,
                        transform.localRotation.y,
                        _whileDragLocalRotation
                        );
                }

                for (int i = 0; i < _disableWhileDraggingObjects.Length; i++)
                {
                    HOManager.SetVisibleGameObject(_disableWhileDraggingObjects[i], false);
                }

                // A custom start sound replaces the shared default; it is not added on top of it.
                if (_startDragSound != null) {
                    StaticInstance<AudioSystem>.Instance
                    .PlayEffectSound(_startDragSound);
                }
                else {
                    StaticInstance<AudioSystem>.Instance
                    .PlayEffectSound(CommonSounds.ho_drag_start);
                }

                // This call comes last, so the controller only takes over once the transform has
                // been saved and reparented.
                DraggableObjectsController.StartDrag(this);
            }
        }

        public void StopDrag()
        {
            UniversalHOStageClassicEventDragDrop intersectionUniversalHOStageClassicEventDragDrop = null;
            foreach (var item in _universalHOStageClassicEventDragDrops)
            {
                // The overlap test runs before the transform is reset below, while the object
                // still sits where the player released it. With events E1 and E2 whose zones both
                // overlap, only E1 is completed.
                if (DraggableObjectsController.IsGameObjectsIntersects(gameObject, item.DropZone.gameObject)) {
                    intersectionUniversalHOStageClassicEventDragDrop = item;
                    break;
                }
            }

            // The object goes back to its start on every drop, correct ones included; a successful
            // drop shows up only through the event's completion.
            transform.SetParent(_startParent);
            transform.localPosition = _startLocalPosition;
            transform.localScale = _startLocalScale;
            transform.localRotation = _startLocalRotation;

            for (int i = 0; i < _disableWhileDraggingObjects.Length; i++)
            {
                HOManager.SetVisibleGameObject(_disableWhileDraggingObjects[i], true);
            }

            if (intersectionUniversalHOStageClassicEventDragDrop != null) {
                // A correct drop has no shared fallback sound, so it is silent unless a clip is
                // assigned.
                if (_correctDropSound != null) {
                    StaticInstance<AudioSystem>.Instance
                    .PlayEffectSound(_correctDropSound);
                }

                intersectionUniversalHOStageClassicEventDragDrop.SetCompletedInRuntime();
            }
            else {
                // A drop outside every zone counts as a miss click as well as playing the
                // wrong-drop sound.
                HOMissClickManager.OnHOMissClick();

                if (_wrongDropSound != null) {
                    StaticInstance<AudioSystem>.Instance
                    .PlayEffectSound(_wrongDropSound);
                }
                else {
                    StaticInstance<AudioSystem>.Instance
                    .PlayEffectSound(CommonSounds.wrong_apply);
                }
            }
        }

        public void SetPosition(Vector3 position)
        {
            transform.localPosition = position;
        }

        /// <summary>
        /// Returns true only when every registered event is completed; with no events registered it
        /// returns true.
        /// </summary>
        public bool IsCompleted()
        {
            bool isCompleted = true;

            foreach (var item in _universalHOStageClassicEventDragDrops)
            {
                if (!item.IsCompleted) {
                    isCompleted = false;
                    break;
                }
            }

            return isCompleted;
        }

        /// <summary>
        /// functionEnd runs either after the completion effects or at once, so the caller always
        /// continues.
        /// </summary>
        public void TryCompleteInRuntime(MonoBehaviour monoBehaviour, Action functionEnd)
        {
            if (IsCompleted()) {
                ShowCompleteEffects(monoBehaviour, functionEnd);
            }
            else {
                functionEnd?.Invoke();
            }
        }

        public void TryCompleteInLoad()
        {
            if (IsCompleted()) {
                LoadCompleteEffects();
            }
        }

        public override void UpdateInput()
        {
            bool isActiveCanvas = false;

            // Input stays on while the object is unlocked and at least one registered event is
            // still incomplete. With events [done, pending] it stays on; with [done, done] it
            // turns off.
            if (!IsLocked) {
                foreach (var item in _universalHOStageClassicEventDragDrops)
                {
                    if (!item.IsCompleted) {
                        isActiveCanvas = true;
                    }
                }
            }
            // Colliders are switched along with raycast blocking, so a finished or locked object
            // neither takes clicks nor has active colliders.
            _canvasGroup.blocksRaycasts = isActiveCanvas;

            for (int i = 0; i < _colliders.Length; i++)
            {
                _colliders[i].enabled = isActiveCanvas;
            }
        }

        public void ShowCompleteEffects(MonoBehaviour monoBehaviour, Action functionEnd)
        {
            _completeEffectsList.Show(monoBehaviour, null, true, functionEnd);
        }

        public void LoadCompleteEffects()
        {
            _completeEffectsList.Load();
        }
    }
}
