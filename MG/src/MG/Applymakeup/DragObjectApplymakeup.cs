/*
 * Drag-and-drop for one make-up item. The stage calls Init once to cache the item's images and
 * colliders and to pick its home and drag parents. A pointer press lights the "while dragging"
 * images, plays a sound and lifts the item onto the drag layer. CheckBehavior then restores the
 * idle look and looks for the drop zone among the intersections collected by the base class. A hit
 * disables the item, runs its correct-drop steps and reports to the stage when they finish; a miss
 * runs the wrong-drop steps. In both cases the item snaps back to its start position.
 */
using System.Collections.Generic;
using MG.Base;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utilities;

namespace MG.Applymakeup
{
    public class DragObjectApplymakeup : DragObjectBase
    {
        /// <summary>
        /// Only this zone's GameObject counts as a correct drop in CheckBehavior; any other
        /// intersection is treated as a miss.
        /// </summary>
        [SerializeField] private DropZoneApplymakeup _dropZone;
        [SerializeField] private List<ActionStep> _correctDropSteps;
        [SerializeField] private List<ActionStep> _wrongDropSteps;
        [SerializeField] private List<DragObjectApplymakeup> _blockDragObject;
        /// <summary>
        /// These images are transparent while idle and opaque while dragging, and
        /// _hidesWhileDragging does the reverse. Init, OnPointerDown and CheckBehavior each set
        /// both lists.
        /// </summary>
        [SerializeField] private List<Image> _lightsWhileDragging = new List<Image>();
        [SerializeField] private List<Image> _hidesWhileDragging = new List<Image>();
        /// <summary>
        /// Only UpdateState recolors these: white while the item is enabled, dark grey (0.2, 0.2,
        /// 0.2) once it is disabled.
        /// </summary>
        [SerializeField] private List<Image> _backImages = new List<Image>();

        [SerializeField] private AudioClip _startDragSound;
        [SerializeField] private AudioClip _endDragSound;
        public List<DragObjectApplymakeup> BlockDragObject => _blockDragObject;

        private MmgApplymakeupStage _mmgApplymakeupStage;
        private Image[] _images;
        private Collider2D[] _colliders;
        private bool _isDragging;
        
        /// <summary>
        /// Must run before the first drag. It caches every child Image and Collider2D, including
        /// inactive ones, for UpdateState, and stores the current parent as the home layer. The
        /// drag layer is the parent of the minigame panel.
        /// </summary>
        public void Init(MmgApplymakeupStage mmgApplymakeupStage)
        {
            _mmgApplymakeupStage = mmgApplymakeupStage;
                    
            _images = GetComponentsInChildren<Image>(true);
            _colliders = GetComponentsInChildren<Collider2D>(true);
            _currentLayer = transform.parent;
            _dragLayer = InterfaceController.Instance.Panels.Mg.transform.parent;

            foreach (Image image in _lightsWhileDragging)
            {
                image.SetColor(RGBA.Alpha, 0.0f);
            }
            
            foreach (Image image in _hidesWhileDragging)
            {
                image.SetColor(RGBA.Alpha, 1.0f);
            }
        }
        
        public override void OnPointerDown(PointerEventData eventData)
        {
            // Blocks a second press from restarting the drag. CheckBehavior clears the flag.
            if (_isDragging) return;
            
            _isDragging = true;
            
            foreach (Image image in _lightsWhileDragging)
            {
                image.SetColor(RGBA.Alpha, 1.0f);
            }
            
            foreach (Image image in _hidesWhileDragging)
            {
                image.SetColor(RGBA.Alpha, 0.0f);
            }
            
            // Saved so CheckBehavior can put the item back after any drop, correct or wrong.
            _startPosition = transform.position;
            
            StartDrag();
        }

        public void StartDrag()
        {
            if (_startDragSound != null)
            {
                AudioSystem.Instance.PlayEffectSound(_startDragSound);
            }
            
            BaseDragNDrop.StartDrag(this, 0);
            // Reparenting to the drag layer and making the item the last sibling draws it above
            // the minigame panel's content while it is dragged.
            transform.SetParent(_dragLayer);
            transform.SetAsLastSibling();
        }
        
        public override void CheckBehavior()
        {
            _isDragging = false;
            
            foreach (Image image in _lightsWhileDragging)
            {
                image.SetColor(RGBA.Alpha, 0.0f);
            }
            
            foreach (Image image in _hidesWhileDragging)
            {
                image.SetColor(RGBA.Alpha, 1.0f);
            }
            
            if (_endDragSound != null)
            {
                AudioSystem.Instance.PlayEffectSound(_endDragSound);
            }
            
            var isHit = false;
            // The first intersection that matches the drop zone ends the search, so the
            // correct-drop steps run at most once per drop.
            for (var i = 0; i < _intersections.Count; ++i)
            {
                //если коллаидер зоны бросания
                if (_intersections[i] == _dropZone.gameObject)
                {
                    isHit = true;
                    
                    // Turns off colliders and raycast targets and darkens the back images, so a
                    // placed item cannot be picked up again.
                    UpdateState(false);
                    
                    ExecuteCorrectDropSteps(() =>
                    {
                        _mmgApplymakeupStage.SetDragDropEventDone(this);
                    });
                    
                    break;
                }
            }
            
            // This runs on a hit as well. The item returns home while the correct-drop steps play,
            // and the stage only hears of the drop once those steps complete.
            transform.SetParent(_currentLayer);
            transform.position = _startPosition;

            if (!isHit)
            {
                ExecuteWrongDropSteps(null);
            }
        }

        /// <summary>
        /// true restores colliders, raycasts and white backs; false disables them all and greys the
        /// backs.
        /// </summary>
        public void UpdateState(bool state)
        {
            foreach (Collider2D collider in _colliders)
            {
                collider.enabled = state;
            }
            
            foreach (Image image in _images)
            {
                image.raycastTarget = state;
            }
            
            foreach (Image image in _backImages)
            {
                image.color = state ? Color.white : new Color(0.2f, 0.2f, 0.2f, 1.0f);
            }
        }

        public void ExecuteCorrectDropSteps(System.Action functionEnd)
        {
            Executor.Execute(_correctDropSteps, gameObject, functionEnd);
        }
        
        /// <summary>
        /// Lets the stage load the correct-drop steps through Executor.Load without executing them,
        /// for example when restoring an item that was already placed.
        /// </summary>
        public void LoadCorrectDropSteps()
        {
            Executor.Load(_correctDropSteps);
        }

        public void ExecuteWrongDropSteps(System.Action functionEnd)
        {
            Executor.Execute(_wrongDropSteps, gameObject, functionEnd);
        }
    }
}
