/*
 * A draggable piece that reports clicks, tracks which holders its trigger collider overlaps, and
 * on drop places itself in the holder nearest the pointer or back in the holder it came from.
 * MgDemining drives it through OnClick, OnStartDrag and CheckBehavior.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Action = System.Action;

namespace MG.MgDemining
{
    [RequireComponent(typeof(PolygonCollider2D))]
    public class Piece : MonoBehaviour, IPointerDownHandler
    {
        public int Value
        {
            get
            {
                return _value;
            }
        }

        public Transform Parent
        {
            get
            {
                return _parent;
            }
            // Setting the parent also caches its Holder component, null when the parent has none;
            // OnStartDrag and CheckBehavior use that cached holder.
            set
            {
                _parent = value;
                _holder = _parent.gameObject.GetComponent<Holder>();
            }
        }

        [SerializeField] private int _value;
        [SerializeField] private AudioClip _startDragSound;
        [SerializeField] private AudioClip _dropSound;

        private Transform _parent;
        private Holder _holder;
        private Vector3 _startPosition = Vector3.zero;
        private List<GameObject> _intersections = new List<GameObject>();
        private Image[] _images;

        public System.Action<Piece> OnClick;

        /// <summary>
        /// Must run before SetInteractible, which loops over the images cached here.
        /// </summary>
        public void Init()
        {
            _images = GetComponentsInChildren<Image>();
            SetInteractible(true);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            OnClick?.Invoke(this);
        }

        public void OnStartDrag(bool memorizeParant)
        {
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_startDragSound, false, 1f, 1f);
            // A zero local position counts as not yet recorded, so only the first drag start
            // stores it.
            if (_startPosition == Vector3.zero)
            {
                _startPosition = transform.localPosition;
            }

            // When true, the current parent becomes the home holder and that holder is emptied.
            if (memorizeParant)
            {
                Parent = transform.parent;
                _holder.SetPiece(null);
            }
        }

        /// <summary>
        /// Toggles raycast targets on child images, which decides whether pointer-down reaches the
        /// piece.
        /// </summary>
        public void SetInteractible(bool state)
        {
            foreach (var item in _images)
            {
                item.raycastTarget = state;
            }
        }

        /// <summary>
        /// Only holder objects are tracked, each once, so the list holds the holders currently
        /// overlapped.
        /// </summary>
        private void OnTriggerEnter2D(Collider2D other)
        {
            if (other.gameObject.GetComponent<Holder>())
            {
                if (!_intersections.Exists(x => x == other.gameObject))
                {
                    _intersections.Add(other.gameObject);
                }
            }
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            if (_intersections.Exists(x => x == other.gameObject))
            {
                _intersections.Remove(other.gameObject);
            }
        }

        public Piece CheckBehavior()
        {
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_dropSound, false, 1f, 1f);
            var tempHolders = new List<Holder>();
            for (var i = 0; i < _intersections.Count; i++)
            {
                tempHolders.Add(_intersections[i].GetComponent<Holder>());
            }

            if (tempHolders.Count > 0)
            {
                var tempPos = (Vector3)DragDropHelpMethods.GetPointerPosition();
                tempPos.z = 0;
                // Keeps the holder closest to the pointer on a flat z plane; with distances 1.5
                // and 0.8 the second wins. Whatever that holder's SetPiece returns goes back to
                // MgDemining to carry next.
                var tempInt = 0;
                var tempFloat = 10000f;
                var dist = 10000f;
                for (var i = 0; i < tempHolders.Count; i++)
                {
                    dist = Vector3.Distance(tempPos, tempHolders[i].transform.position);
                    if (tempFloat > dist)
                    {
                        tempFloat = dist;
                        tempInt = i;
                    }
                }
                return tempHolders[tempInt].SetPiece(this);
            }
            else
            {
                // With no holder under the piece it goes back to its home holder, and null ends
                // the drag chain.
                _holder.SetPiece(this);
                return null;
            }
        }
    }
}
