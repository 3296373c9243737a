/*
 * Makes a clickable slot that holds one piece and names the color and type it wants. Clicks go to
 * the piece manager, which swaps the pieces between two clicked slots.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class MikePieceSlots : MonoBehaviour, IPointerDownHandler, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] private MikesPieceManager _mikesPieceManager;

    [SerializeField] private MikePiece _heldPiece;

    [SerializeField] private MikePiece _correctPiece;

    [SerializeField] private MikePiece _initialPiece;

    [SerializeField] private MikePieceColor _setColor;

    [SerializeField] private MikePieceType _setType;

    public bool InputEnabled { get; set; } = true;


    public MikePiece InitialPiece { get => _initialPiece; }
    public MikePiece HeldPiece { get => _heldPiece; set => _heldPiece = value; }

    public MikePiece CorrectPiece { get => _correctPiece; }

    public MikePieceColor SetColor { get => _setColor; }

    public MikePieceType SetType { get => _setType; }

    /// <summary>
    /// An editor menu action that records the held piece as the one a reset returns to.
    /// </summary>
    [ContextMenu("SetInitial")]
    public void SetInitial()
    {
        _initialPiece = _heldPiece;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // Turned off once the stage ends, so clicks no longer select or swap.
        if (!InputEnabled)
        {
            return;
        }

        _heldPiece.ScaleEffect();
        _mikesPieceManager.SwapPieces(this);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Hover shows the held piece's ring whether or not input is enabled.
        _heldPiece.HighlightRing.gameObject.SetActive(true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        _heldPiece.HighlightRing.gameObject.SetActive(false);
    }
}
