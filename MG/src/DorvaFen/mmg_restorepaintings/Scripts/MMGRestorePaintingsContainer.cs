/*
 * Painting container for the restore-paintings stage: it tracks whether the pointer is over it,
 * holds the anchor transform a swap item is parented to, and switches painting and patch sprites
 * between their colour and no-colour versions.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DorvaFen.mmg_restorepaintings.Scripts
{
    public class MmgRestorePaintingsContainer : PointerEventsHandler
    {
        [SerializeField] private Transform _swapItemBase;
        [SerializeField] private Image _painting;
        [SerializeField] private Sprite _colorPainting;
        [SerializeField] private Sprite _noColorPainting;
        [SerializeField] private Image _patch;
        [SerializeField] private Sprite _colorPatch;
        [SerializeField] private Sprite _noColorPatch;
        
        public SwapContainerInfo SwapContainerInfo { get; set; }
        public bool IsPointerAbove { get; private set; }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            IsPointerAbove = true;
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            IsPointerAbove = false;
        }

        public Transform GetSwapItemBase => _swapItemBase;

        
        public void SetImageSprite(bool isCorrect)
        {
            if (isCorrect)
            {
                _painting.sprite = _colorPainting;
                // A correct painting stops taking raycasts and clears IsPointerAbove, so the
                // stage's drop search does not find it through a left-over flag.
                IsPointerAbove = false;
                _painting.raycastTarget = false;
                
                // The patch image is optional; without one only the painting sprite changes.
                if (_patch != null)
                {
                    _patch.sprite = _colorPatch;
                }
            }
            else
            {
                _painting.sprite = _noColorPainting;
                _painting.raycastTarget = true;

                if (_patch != null)
                {
                    _patch.sprite = _noColorPatch;
                }
            }
        }
    }
}
