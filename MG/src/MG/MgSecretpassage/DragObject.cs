/*
 * A draggable UI piece for the tile puzzle. Init caches its start position and components, and the
 * trigger callbacks track which tile colliders it currently overlaps. CheckBehavior runs on drop:
 * it places the piece onto the nearest free overlapped tile through TileController.SetImage, then
 * snaps it back to its start position. Init must run before SetInput, which uses the cached Image
 * and Collider2D.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MG.MgSecretpassage
{
    [RequireComponent(typeof(Image))]
    [RequireComponent(typeof(Collider2D))]
    public class DragObject : DragObjectBase
    {
        public Sprite Right { get => _right; private set => _right = value; }
        public Sprite Wrong { get => _wrong; private set => _wrong = value; }

        [SerializeField]
        private Sprite _right;
        [SerializeField]
        private Sprite _wrong;
    
        [SerializeField] private AudioClip _startDragSound;
        [SerializeField] private AudioClip _dropSound;
        [SerializeField] private AudioClip _useSound;

        private Image _image;
        private Collider2D _collider;
    
        public void Init()
        {
            _startPosition = transform.localPosition;
            _image = GetComponent<Image>();
            _collider = GetComponent<Collider2D>();
        }

        /// <summary>
        /// Turns the image raycast and the collider on or off together, so a disabled piece can
        /// neither be grabbed nor register tile overlaps.
        /// </summary>
        public void SetInput(bool state)
        {
            _image.raycastTarget = state;
            _collider.enabled = state;
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_startDragSound);
            base.OnPointerDown(eventData);
        }

        protected override void OnTriggerEnter2D(Collider2D other)
        {
            // Only objects carrying a TileController are recorded, each at most once, so
            // CheckBehavior can fetch that component from every entry.
            if (other.gameObject.GetComponent<TileController>() 
                && !_intersections.Exists(x => x == other.gameObject))
            {
                _intersections.Add(other.gameObject);
            }
        } 
    
        protected override void OnTriggerExit2D(Collider2D other)
        {
            if (_intersections.Exists(x => x == other.gameObject))
            {
                _intersections.Remove(other.gameObject);
            }
        }

        public override void CheckBehavior()
        {
            List<TileController> intersections = new List<TileController>();
        
            for (int i = 0; i < _intersections.Count; i++)
            {
                intersections.Add(_intersections[i].GetComponent<TileController>());
            }

            // Tiles that already hold a piece are discarded, so a drop over only occupied tiles
            // plays the drop sound and places nothing.
            intersections.RemoveAll(x => x.Current != null);

            if (intersections.Count > 0)
            { 
                Vector3 position = DragDropHelpMethods.GetPointerPosition();
                position.z = 0;
                // Picks the tile whose local position is closest to the pointer: for distances 30
                // and 12 the index ends at 1. The index starts at 0, so the first tile is chosen
                // when none is closer than the 10000 start value.
                int minDistanceIndex = 0;
                float minDistance = 10000;
                float distance = 10000;
                for (int i = 0; i < intersections.Count; i++)
                {
                    distance = Vector3.Distance(position,
                        intersections[i].transform.localPosition);
                    if (minDistance > distance)
                    {
                        minDistance = distance;
                        minDistanceIndex = i;
                    }
                }

                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_useSound);
                intersections[minDistanceIndex].SetImage(this, false);
            }
            else
            {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_dropSound);
            }

            if (_currentLayer)
            {
                transform.SetParent(_currentLayer);
            }

            // Whether or not a tile took it, the piece itself always returns to the position Init
            // recorded.
            transform.localPosition = _startPosition;
        }
    }
}
