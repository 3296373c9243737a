/*
 * Event completed by moving a drag object onto a drop zone; it counts as locked or hidden when
 * either part is. At runtime it completes only when unlocked, visible and unfinished. It then runs
 * the drag object's completion, then the drop zone's, and shows completion effects only after
 * both. The mode decides which parts appear in the checking lists.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace HOSystem
{
    public class UniversalHOStageClassicEventDragDrop : AUniversalHOStageClassicEvent
    {
        /// <summary>
        /// Standart uses both parts, FromPanelToScene only the drop zone, and FromSceneToPanel only
        /// the drag object, in the checking lists below.
        /// </summary>
        private enum DragDropMode
        {
            Standart,
            FromPanelToScene,
            FromSceneToPanel
        }
        
        [SerializeField]
        private UniversalHOStageClassicEventDragDropObject _dragObject;
        public UniversalHOStageClassicEventDragDropObject DragObject => _dragObject;
        
        [SerializeField]
        private UniversalHOStageClassicEventDragDropZone _dropZone;
        public UniversalHOStageClassicEventDragDropZone DropZone => _dropZone;

        [SerializeField]
        private DragDropMode _dragDropMode;

        public override bool IsLocked => _dragObject.IsLocked || _dropZone.IsLocked;
        public override bool IsHidden => _dragObject.IsHidden || _dropZone.IsHidden;
        public override bool IsAvailableForHint => !IsCompleted && !IsLocked;

        public override void Init()
        {
            base.Init();
            _dragObject.Init(this);
            _dropZone.Init(this);
        }

        public override void SetCompletedInRuntime()
        {
            // Adds the hidden check that the base version lacks. The flag and locked events are
            // settled before the chained completions start.
            if (!IsLocked && !IsHidden && !IsCompleted)
            {
                _isCompleted = true;
                UpdateInput();
                UnlockLockedEvents();
                _dragObject.TryCompleteInRuntime(this, () =>
                {
                    _dropZone.TryCompleteInRuntime(this, () =>
                    {
                        ShowCompleteEffects(this, OnComplete, OnFullyComplete);
                    });
                });
            }
            else
            {
                Debug.LogWarning($"This HOEvent is locked or hidden or completed!", this);
            }
        }

        public override void SetCompletedInLoad()
        {
            // The base marks completion and restores effects first; then both parts jump to their
            // completed state without callbacks.
            base.SetCompletedInLoad();
            _dragObject.TryCompleteInLoad();
            _dropZone.TryCompleteInLoad();
        }

        protected override void UpdateInput()
        {
            _dragObject.UpdateInput();
            _dropZone.UpdateInput();
        }

        public override void Lock(object locker)
        {
            // Both parts are locked with this event as the key, not the passed locker.
            _dragObject.Lock (this);
            _dropZone.Lock (this);
        }
        public override void Unlock(object locker)
        {
            _dragObject.Unlock (this);
            _dropZone.Unlock (this);
        }

        public override UniversalHOHintAction GetHintAction()
        {
            // Hints always show both parts, unlike the checking lists, which follow the mode.
            return new UniversalHOHintAction()
            {
                GameObjectsForHint = new List<GameObject>(){_dragObject.gameObject, _dropZone.gameObject},
                IsResetHint = true
            };
        }

        public override List<GameObject> GetHintGameObjectsForChecking()
        {
            List<GameObject> result = new List<GameObject>();

            // Example: FromPanelToScene fails this test and passes the next one, so the result
            // holds only the drop zone.
            if (_dragDropMode == DragDropMode.Standart || _dragDropMode == DragDropMode.FromSceneToPanel)
            {
                result.Add(_dragObject.gameObject);
            }
            if (_dragDropMode == DragDropMode.Standart || _dragDropMode == DragDropMode.FromPanelToScene)
            {
                result.Add(_dropZone.gameObject);
            }
            
            return result;
        }

        public override List<AUniversalHOLockedObject> GetUniversalHOLockedObjectsForChecking()
        {
            List<AUniversalHOLockedObject> result = new List<AUniversalHOLockedObject>();

            // Follows the same mode rules as the game-object list above, returning the parts
            // themselves.
            if (_dragDropMode == DragDropMode.Standart || _dragDropMode == DragDropMode.FromSceneToPanel)
            {
                result.Add(_dragObject);
            }
            if (_dragDropMode == DragDropMode.Standart || _dragDropMode == DragDropMode.FromPanelToScene)
            {
                result.Add(_dropZone);
            }
            
            return result;
        }
    }
}
