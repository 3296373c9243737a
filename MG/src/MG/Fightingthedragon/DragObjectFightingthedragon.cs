/*
 * A draggable piece that the stage places on drop zones. When pressed, it tells the stage to pair
 * it with a null zone and lifts itself back under its start parent. When released, it takes the
 * first free drop zone it intersects, then calls UpdateState. UpdateState either snaps it onto its
 * assigned zone or sends it home, then shows its correct or wrong lights. The stage holds the
 * object-to-zone pairing, and this class only reads it back through stage queries. Init must run
 * before any pointer event, because every later step uses the cached stage, start parent and child
 * components.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MG.Fightingthedragon
{
    public class DragObjectFightingthedragon : DragObjectBase
    {
        private MmgFightingthedragonStage _mmgFightingthedragonStage;
        [SerializeField] protected AudioClip _startDragSound;
        /// <summary>
        /// Read by the drop zone to work out how far it sinks under this object.
        /// </summary>
        [SerializeField] private float _mass = 1f;
        [SerializeField] private AudioClip _endDragSound;
        /// <summary>
        /// Defaults to an empty array, so the light loops simply do nothing when none are assigned.
        /// </summary>
        [SerializeField] private GameObject[] _correctLights = new GameObject[0];
        [SerializeField] private GameObject[] _wrongLights = new GameObject[0];

        /// <summary>
        /// Captured in Init. The object is returned here when pressed and whenever it has no zone.
        /// </summary>
        private Transform _startParent;
        private Image[] _images;
        private Collider2D[] _colliders;
        /// <summary>
        /// Length in seconds of the snap tween, both onto a zone and back home.
        /// </summary>
        private float animationTime = 0.2f;

        public float Mass
        {
            get => _mass;
        }

        /// <summary>
        /// Records the local position and parent as the home spot. Passing true to
        /// GetComponentsInChildren includes inactive children, so SetActiveInput also reaches
        /// components that start disabled.
        /// </summary>
        public void Init(MmgFightingthedragonStage mmgFightingthedragonStage)
        {
            _mmgFightingthedragonStage = mmgFightingthedragonStage;
            _startPosition = transform.localPosition;
            _startParent = transform.parent;

            _images = GetComponentsInChildren<Image>(true);
            _colliders = GetComponentsInChildren<Collider2D>(true);
        }
        public override void OnPointerDown(PointerEventData eventData)
        {
            if (_startDragSound != null) StaticInstance<AudioSystem>.Instance.PlayEffectSound(_startDragSound);

            BaseDragNDrop.StartDrag(this, 0);
            // Pairs this object with a null zone through the stage before the drag starts, and the
            // lights are cleared below.
            _mmgFightingthedragonStage.SetDragObjectOnDropZone(this, null, true);
            transform.SetParent(_startParent);
            // Becoming the last sibling makes the piece draw above its UI siblings while it is
            // dragged.
            transform.SetAsLastSibling();
            SetCorrectLights(false);
            SetWrongLights(false);
        }
        public override void CheckBehavior()
        {
            if (_endDragSound != null) StaticInstance<AudioSystem>.Instance.PlayEffectSound(_endDragSound);

            // Intersections are tried in list order and the first free zone wins. The break stops
            // the piece from being placed twice. If no zone is free, nothing is assigned and
            // UpdateState sends the piece home.
            for (int i = 0; i < _intersections.Count; i++)
            {
                DropZoneFightingthedragon dropZone = _intersections[i].GetComponent<DropZoneFightingthedragon>();
                if (dropZone && _mmgFightingthedragonStage.IsDragZoneFree(dropZone))
                {
                    _mmgFightingthedragonStage.SetDragObjectOnDropZone(this, dropZone, false);
                    break;
                }
            }
            UpdateState(true);
        }
        /// <summary>
        /// Locks input through LockController. Both branches unlock at the end of their completion
        /// action, after the tween or at once when isWithAnimation is false, and then let the stage
        /// check for a win.
        /// </summary>
        public void UpdateState(bool isWithAnimation)
        {
            SetCorrectLights(false);
            SetWrongLights(false);

            LockController.Instance.Lock(this);

            DropZoneFightingthedragon dropZone = _mmgFightingthedragonStage.GetDropZoneForDragObject(this);
            if(dropZone != null)
            {
                // Passing true keeps the world position, so the following local move to zero
                // slides the piece from where it was dropped onto the zone's pivot.
                transform.SetParent(dropZone.transform, true);

                Action animationEnd = () =>
                {
                    bool isCurrentZoneCorrect = _mmgFightingthedragonStage.IsDragObjectHaveCorrectDropZone(this);
                    SetCorrectLights(isCurrentZoneCorrect);
                    SetWrongLights(!isCurrentZoneCorrect);

                    // When the stage blocks placed pieces, a piece on its correct zone loses
                    // collider and raycast input and can no longer be picked up.
                    if(_mmgFightingthedragonStage.IsBlockObjectOnCorrectZone)
                    {
                        SetActiveInput(!isCurrentZoneCorrect);
                    }

                    // Refreshes the zone's own lights and its sink offset for the newly placed
                    // object.
                    dropZone.UpdateState(true);
                    LockController.Instance.UnLock(this);
                    _mmgFightingthedragonStage.CheckWinAndComplete();
                };

                if (isWithAnimation)
                {
                    transform.DOLocalMove(Vector3.zero, animationTime).OnComplete(() => animationEnd());
                }
                else
                {
                    transform.localPosition = Vector3.zero;
                    animationEnd();
                }
            }
            else
            {
                transform.SetParent(_startParent, true);

                Action animationEnd = () =>
                {
                    // A piece sent home gets its input back, undoing any block from an earlier
                    // correct placement.
                    if (_mmgFightingthedragonStage.IsBlockObjectOnCorrectZone)
                    {
                        SetActiveInput(true);
                    }

                    LockController.Instance.UnLock(this);
                    _mmgFightingthedragonStage.CheckWinAndComplete();
                };

                if (isWithAnimation)
                {
                    transform.DOLocalMove(_startPosition, animationTime).OnComplete(() => animationEnd());
                }
                else
                {
                    transform.localPosition = _startPosition;
                    animationEnd();
                }
            }
        }

        /// <summary>
        /// Switches both the 2D colliders and the Image raycast targets, so the piece stops
        /// receiving UI pointer events as well as collider contacts.
        /// </summary>
        private void SetActiveInput(bool isActive)
        {
            for(int i = 0; i < _colliders.Length; i++)
            {
                _colliders[i].enabled = isActive;
            }
            for (int i = 0; i < _images.Length; i++)
            {
                _images[i].raycastTarget = isActive;
            }
        }
        private void SetCorrectLights(bool state)
        {
            if (_correctLights != null)
            {
                for (int i = 0; i < _correctLights.Length; i++)
                {
                    if (_correctLights[i] != null)
                    {
                        _correctLights[i].SetActive(state);
                    }
                }
            }
        }
        private void SetWrongLights(bool state)
        {
            if (_wrongLights != null)
            {
                for (int i = 0; i < _wrongLights.Length; i++)
                {
                    if (_wrongLights[i] != null)
                    {
                        _wrongLights[i].SetActive(state);
                    }
                }
            }
        }
    }
}
