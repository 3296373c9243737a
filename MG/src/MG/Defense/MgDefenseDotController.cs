/*
 * Lets a dot be picked up with one press and dropped with the next. While dragging, the dot
 * follows the pointer. On the second press, or when the pointer leaves the grid, the manager picks
 * and records the nearest free cell and the dot glides there. The lock is taken at drop time and
 * released only after the dot settles, and the other dots' colliders stay off for the whole drag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace MG.Defense
{
    public class MgDefenseDotController : MonoBehaviour, IPointerDownHandler
    {
        private bool _isDragging = false;

        [SerializeField] private List<MgDefenseLineController> _lines;
        public List<MgDefenseLineController> Lines
        {
            get => _lines;
            private set => _lines = value;
        }
        
        [SerializeField] private MgDefense _mgManager;
        
        public void OnPointerDown(PointerEventData eventData)
        {
            if (!_isDragging)
            {
                // Every dot is disabled and then this one is turned back on, so the second press
                // can only land on the dragged dot.
                _mgManager.EnableDots(false);
                GetComponent<BoxCollider2D>().enabled = true;
                _isDragging = true;
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_mgManager.StartDragDotAudio, false, 1, 1);
                StartCoroutine(DragDropDot());   
            }
            else
            {
                // Ends the drag; the coroutine sees the cleared flag on its next frame and
                // finishes the drop.
                LockController.Instance.Lock(this);
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_mgManager.DropDotAudio, false, 1, 1);
                _isDragging = false;
            }
        }

        private IEnumerator DragDropDot()
        {
            foreach (var line in _lines)
            {
                line.UpdateLine(true);
            }

            while (_isDragging)
            {
                transform.position = DragDropHelpMethods.GetPointerPosition();
                if (!_mgManager.IsMouseInsideGrid())
                {
                    LockController.Instance.Lock(this);
                    _isDragging = false;
                    break;
                }
                yield return null;
            }

            // GetClosestCell also records the move, which can complete a stage.
            var destination = _mgManager.GetClosestCell(transform);
            while (!DragDropHelpMethods.AreVectorsEqual(transform.position, destination))
            {
                // The glide runs at a fixed 100 units per second, not over a fixed time.
                transform.position = Vector2.MoveTowards(transform.position, destination, 100 * Time.deltaTime);
                yield return null;
            }

            transform.position = destination;

            foreach (var line in _lines)
            {
                line.UpdateLine(false);
            }
            
            _mgManager.EnableDots(true);
            LockController.Instance.UnLock(this);
        }

        private void OnDestroy()
        {
            StopAllCoroutines();
            if (LockController.Instance != null)
                LockController.Instance.UnLock(this);
        }
    }
}
