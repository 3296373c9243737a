/*
 * Represents a map piece that can be dragged and dropped onto another piece to swap places. A
 * click on an unlocked piece raises its sprites' sorting order, hands the piece to the drag system
 * and starts a per-frame search for the nearest overlapping unlocked piece, which it highlights.
 * Trigger enter and exit events keep the overlap list current. When CheckBehavior runs, the search
 * stops, the sorting order is restored and OnSwap reports this piece and the chosen candidate,
 * which may be null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

namespace MG.PastTwo
{
    public class MapPiceController : NotUIDragObjectBase
    {
        /// <summary>
        /// Locked pieces cannot be dragged and are never added to another piece's overlap list, so
        /// they are never swap targets.
        /// </summary>
        [SerializeField] private bool _isLocked;
        [SerializeField] private SpriteRenderer _lockSprite;
        [SerializeField] private List<SpriteRenderer> _sprites;
        [SerializeField] private int _plusLayerWhileDrag;
        /// <summary>
        /// Unlocked pieces currently touching this one's trigger, without duplicates; removal on
        /// exit ignores pieces that were never added.
        /// </summary>
        protected List<MapPiceController> _intersections = new List<MapPiceController>();
        public Action<MapPiceController, MapPiceController> OnSwap;
        public Action OnStartDrag;
        
        private int _index;
        private Collider2D _collider;
        /// <summary>
        /// Nearest overlapping piece during the current drag, or null; it is the piece shown half
        /// transparent.
        /// </summary>
        private MapPiceController _currentCondidate;

        public bool IsLocked => _isLocked;
        public List<SpriteRenderer> Sprites
        {
            get => _sprites;
            set => _sprites = value;
        }
        public int Index => _index;
        public Collider2D Collider => _collider;

        public override void OnPointerClick(PointerEventData pointerEventData)
        {
            if (_isLocked) return;
            OnStartDrag?.Invoke();
            // Raised so the dragged piece draws above its neighbours; CheckBehavior subtracts the
            // same amount.
            foreach (var sprite in _sprites)
            {
                sprite.sortingOrder += _plusLayerWhileDrag;
            }
            BaseDragNDrop.StartDrag(this, true);
            StartCoroutine(CheckCondidate());
        }

        protected override void OnTriggerEnter2D(Collider2D other)
        {
            var newOne = other.gameObject.GetComponent<MapPiceController>();
            if (newOne != null && !newOne.IsLocked && !_intersections.Exists(x => x == newOne))
            {
                _intersections.Add(newOne);
            }
        }

        protected override void OnTriggerExit2D(Collider2D other)
        {
            var newOne = other.gameObject.GetComponent<MapPiceController>();
            _intersections.Remove(newOne);
        }

        public override void CheckBehavior()
        {
            StopAllCoroutines();
            foreach (var sprite in _sprites)
            {
                sprite.sortingOrder -= _plusLayerWhileDrag;
            }
            OnSwap?.Invoke(this, _currentCondidate);
        }

        public void Init(int index)
        {
            foreach (var sprite in _sprites)
            {
                sprite.sortingOrder -= _plusLayerWhileDrag;
            }
            _index = index;
            _collider = GetComponent<Collider2D>();
            // The lock sprite is opaque for locked pieces and fully transparent otherwise; locked
            // pieces also lose their pointer-enter handler.
            _lockSprite.color = _isLocked ? Color.white : new Color(0, 0, 0, 0);
            if (_isLocked) GetComponent<PointerEnterHandler>().enabled = false;
        }

        public void Select(bool state)
        {
            var alpha = 1f;
            // Selected pieces fade to half alpha over 0.3 seconds, and unselected ones fade back
            // to full.
            if (state) alpha = .5f;
            foreach (var sprite in _sprites)
            {
                sprite.DOFade(alpha, .3f);
            }
        }

        public void SetVisible(bool state, Action onComplete = null)
        {
            var last = _sprites.Count - 1;
            if (_isLocked) _lockSprite.DOFade(state ? 1 : 0, .5f);
            for (int i = 0; i < last; i++)
            {
                _sprites[i].DOFade(state ? 1 : 0, .5f);
            }
            // All fades share the same 0.5 second duration, so the callback on the last sprite
            // fires once the whole piece has finished; the list needs at least one sprite.
            _sprites[last].DOFade(state ? 1 : 0, .5f).OnComplete(() => onComplete?.Invoke());
        }

        private IEnumerator CheckCondidate()
        {
            List<int> distances = new List<int>();
            while (true)
            {
                if (_intersections.Count == 0)
                {
                    if (_currentCondidate != null) _currentCondidate.Select(false);
                    _currentCondidate = null;
                }
                else
                {
                    distances.Clear();
                    foreach (var intersection in _intersections)
                    {
                        // Distances are truncated to whole units, so 1.2 and 1.9 both count as 1;
                        // on a tie, IndexOf picks the earlier entry in the overlap list.
                        distances.Add((int)Vector3.Distance(intersection.transform.position, transform.position));
                    }
                    var min = distances.Min(x => x);
                    var newCondidate = _intersections[distances.IndexOf(min)];
                    // The highlight changes only when the nearest piece changes, so the fade is
                    // not restarted every frame.
                    if (_currentCondidate != newCondidate)
                    {
                        if (_currentCondidate != null) _currentCondidate.Select(false);
                        _currentCondidate = newCondidate;
                        if (_currentCondidate != null) _currentCondidate.Select(true);
                    }
                }
                yield return null;
            }
        }
    }
}
