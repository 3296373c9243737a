/*
 * A grid slot in the curiosities puzzle that holds one piece. On pointer down it pulses the piece
 * and passes the slot to the stage's PieceManager for swapping, and hover toggles the held piece's
 * highlight ring. TypeCompleteObserver compares the slot's indices with the held piece's.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace DorvaFen.mmg_curiosities.Scripts
{
    public class Slot : MonoBehaviour, IPointerDownHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public int XIndex => _xIndex;
        public int YIndex => _yIndex;
        public Piece InitialPiece => _initialPiece;
        public Piece HeldPiece
        {
            get
            {
                return _heldPiece;
            }
            set
            {
                _heldPiece = value;
            }
        }
        public Piece CorrectPiece => _correctPiece;
        public MmgCuriositiesStage SetStage { get; set; }
        /// <summary>
        /// Click gate; when false, OnPointerDown does nothing, though hover highlighting still
        /// works.
        /// </summary>
        public bool InputEnabled { get; set; } = true;

        [SerializeField] private Piece _heldPiece = null;
        [SerializeField] private Piece _correctPiece = null;
        [SerializeField] private Piece _initialPiece = null;
        [SerializeField] private int _xIndex = 0;
        [SerializeField] private int _yIndex = 0;

        /// <summary>
        /// Editor context action that records the current held piece as the initial one.
        /// </summary>
        [ContextMenu("SetInitial")]
        public void SetInitial()
        {
            _initialPiece = _heldPiece;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (!InputEnabled)
            {
                return;
            }

            // The pulse plays on every accepted press, whether the press selects, cancels or
            // swaps.
            _heldPiece.ScaleEffect();
            SetStage.SetPieceManager.SwapPieces(this);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {

            // Only the ring is null-checked; a slot with no held piece is not handled.
            if (_heldPiece.HighlightRing != null)
            {
                _heldPiece.HighlightRing.gameObject.SetActive(true);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (_heldPiece.HighlightRing != null)
            {
                _heldPiece.HighlightRing.gameObject.SetActive(false);
            }
        }
    }
}
