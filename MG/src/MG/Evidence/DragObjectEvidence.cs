/*
 * Makes a piece of evidence draggable onto drop zones owned by an MmgEvidenceStage, which holds
 * the placement state. A press clears the object's placement in that state and lifts it under its
 * start parent. On release, CheckBehavior records it on the first free intersecting zone, and
 * UpdateState then places it by the stage's drop type and sets its lights. Init must run first, as
 * every handler uses the stage reference and cached components.
 */
using MG.Base;
using MG.Evidence;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MG.Evidence
{
    public class DragObjectEvidence : DragObjectBase
    {
        /// <summary>
        /// Optional lights shown when the object sits on the right zone or a wrong one; both sets
        /// are off while it is loose.
        /// </summary>
        [SerializeField]
        private GameObject[] _currectLights = new GameObject[0];
        [SerializeField]
        private GameObject[] _wrongLights = new GameObject[0];
        [SerializeField] protected AudioClip _startDragSound;
        [SerializeField] private AudioClip _endDragSound;
        
        private MmgEvidenceStage _mmgEvidenceStage;
        private Transform _startParent;

        private Image[] _images;
        private Collider2D[] _colliders;
        public void Init(MmgEvidenceStage mmgEvidenceStage)
        {
            _mmgEvidenceStage = mmgEvidenceStage;
            _startPosition = transform.localPosition;
            _startParent = transform.parent;
            
            // Includes inactive children, so input is also toggled on parts hidden at the moment.
            _images = GetComponentsInChildren<Image>(true);
            _colliders = GetComponentsInChildren<Collider2D>(true);
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            if (_startDragSound != null)
            {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_startDragSound);
            }
            BaseDragNDrop.StartDrag(this, 0);
            // Clearing the placement on press lets the object be dropped back on the zone it left,
            // since that zone now reads as free.
            _mmgEvidenceStage.RemoveDragObjectFromCurrentDropZone(this);
            // Keeps the world position while leaving the zone's hierarchy, and the last sibling
            // draws above the other UI children.
            transform.SetParent(_startParent);
            transform.SetAsLastSibling();
            
            foreach (GameObject o in _currectLights)
            {
                o.SetActive(false);
            }
            foreach (GameObject o in _wrongLights)
            {
                o.SetActive(false);
            }
        }

        public override void CheckBehavior()
        {
            if (_endDragSound != null)
            {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_endDragSound);
            }
            // The first intersecting zone that is free in the stage's state wins; if none
            // qualifies, nothing is recorded and UpdateState sends the object back to its start
            // spot.
            for (int i = 0; i < _intersections.Count; i++)
            {
                DropZoneEvidence dropZone = _intersections[i].GetComponent<DropZoneEvidence>();
                if (dropZone && _mmgEvidenceStage.IsDragZoneFree(dropZone))
                {
                    _mmgEvidenceStage.SetDragObjectOnDropZone(this, dropZone);
                    break;
                }
            }

            UpdateState();
        }

        public void UpdateState()
        {
            DropZoneEvidence dropZoneEvidence = _mmgEvidenceStage.GetDropZoneForDragObject(this);
            if (dropZoneEvidence != null)
            {
                switch (_mmgEvidenceStage.DragObjectDropType)
                {
                    case MmgEvidenceStage.ObjectDropType.AttachToParentOfDropZone:
                        // Places the object beside the zone, under the zone's parent at the zone's
                        // local position.
                        transform.SetParent(dropZoneEvidence.transform.parent, false);
                        transform.localPosition = dropZoneEvidence.transform.localPosition;
                        break;
                    case MmgEvidenceStage.ObjectDropType.AttachToDropZone:
                        transform.SetParent(dropZoneEvidence.transform, false);
                        transform.localPosition = Vector3.zero;
                        break;
                }

                bool isCorrect = _mmgEvidenceStage.IsDragZoneHaveCorrectObject(dropZoneEvidence);
                foreach (GameObject o in _currectLights)
                {
                    o.SetActive(isCorrect);
                }
                foreach (GameObject o in _wrongLights)
                {
                    o.SetActive(!isCorrect);
                }
                // A correctly placed object stops taking pointer input and cannot be lifted again;
                // a wrong one stays draggable.
                SetActiveInput(!isCorrect);
                dropZoneEvidence.UpdateState();
            }
            else
            {
                transform.SetParent(_startParent, false);
                transform.localPosition = _startPosition;
                
                foreach (GameObject o in _currectLights)
                {
                    o.SetActive(false);
                }
                foreach (GameObject o in _wrongLights)
                {
                    o.SetActive(false);
                }
                SetActiveInput(true);
            }
        }

        private void SetActiveInput(bool isActive)
        {
            foreach (Collider2D c2D in _colliders)
            {
                c2D.enabled = isActive;
            }

            foreach (Image i in _images)
            {
                i.raycastTarget = isActive;
            }
        }
    }
}
