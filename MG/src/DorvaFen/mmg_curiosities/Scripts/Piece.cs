/*
 * A swappable picture piece holding its grid indices and an optional highlight ring. A click pulse
 * shrinks it and scales it back.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace DorvaFen.mmg_curiosities.Scripts
{
    public class Piece : MonoBehaviour
    {
        public int XIndex => _xIndex;
        public int YIndex => _yIndex;
        public Image HighlightRing => _highlightRing;

        public MmgCuriositiesStage SetStage { get; set; }

        [SerializeField] private Image _highlightRing = null;
        [SerializeField] private int _xIndex = 0;
        [SerializeField] private int _yIndex = 0;

        private Vector3 _initialScale;

        private void Start()
        {
            // Captured once so each pulse returns to the original size rather than to a mid-tween
            // size.
            _initialScale = transform.localScale;
        }

        public void ScaleEffect()
        {
            // Shrinks to 80% in 0.15 seconds, then returns; the whole pulse takes 0.3 seconds.
            transform.DOScale(_initialScale * 0.8f, 0.15f).SetEase(Ease.InOutSine).OnComplete(() =>
            {
                transform.DOScale(_initialScale, 0.15f).SetEase(Ease.InOutSine);
            });
        }
    }
}
