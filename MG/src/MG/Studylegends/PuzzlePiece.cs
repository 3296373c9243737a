/*
 * A draggable puzzle piece, built on DragObjectBase, that plays a sound when picked up. On release
 * it marks its own PuzzleCell complete if it was touching that cell. In every case it then returns
 * to its start position and original parent, and the cell hides it once it is done.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

namespace MG.Studylegends
{
    [RequireComponent(typeof(CanvasGroup))]
    [RequireComponent(typeof(PolygonCollider2D))]
    public class PuzzlePiece : DragObjectBase
    {
        [SerializeField] private PuzzleCell _dropZone;
        [SerializeField] private AudioClip _startDragSound;
        [SerializeField] private AudioClip _dropSound;
        private CanvasGroup _cGroup;
        private PolygonCollider2D _collider;
        
        public override void OnPointerDown(PointerEventData eventData)
        {
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_startDragSound);
            base.OnPointerDown(eventData);
        }
        protected override void OnTriggerEnter2D(Collider2D other)
        {
            // Only PuzzleCell colliders are recorded, and each at most once, so the drop check
            // sees the cells the piece has touched.
            if (other.gameObject.GetComponent<PuzzleCell>() &&
                !_intersections.Exists(x => x == other.gameObject))
            {
                _intersections.Add(other.gameObject);
            }
        }

        public override void CheckBehavior()
        {
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_dropSound);
            if (_intersections.Exists(x => x == _dropZone.gameObject))
            {
                _dropZone.State = true;
            }

            // The piece snaps back even on a correct drop; in that case the cell's State setter
            // has already deactivated it.
            transform.localPosition = _startPosition;
            if (_currentLayer)
            {
                transform.SetParent(_currentLayer);
            }
        }
        public void Init()
        {
            _cGroup = GetComponent<CanvasGroup>();
            _collider = GetComponent<PolygonCollider2D>();
        }

        public void SetInput(bool state)
        {
            _collider.enabled = state;
        }

        public void Hide()
        {
            _cGroup.DOFade(0f, 0.3f);
        }
    }
}
