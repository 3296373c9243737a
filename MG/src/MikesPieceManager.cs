/*
 * Swaps the pieces of two clicked slots. The first click only remembers its slot. The second
 * either cancels the pair or animates the two pieces into each other's places, then swaps the
 * slots' references and tells the stage.
 */
using UnityEngine;
using DG.Tweening;

public class MikesPieceManager : MonoBehaviour
{
    [SerializeField] private MikesStuffStage _mikesStuffStage;

    [SerializeField] private AudioClip _selectPiece;

    [SerializeField] private AudioClip _swapPiece;


    private AudioSystem _audioSystem;

    private MikePieceSlots _firstPieceSlot;
    private MikePieceSlots _secondPieceSlot;

    private Sequence _sequence;

    private void Start()
    {
        _audioSystem = StaticInstance<AudioSystem>.Instance;
    }


    public void SwapPieces(MikePieceSlots passedPieceSlot)
    {
        _sequence = DOTween.Sequence();

        if (_firstPieceSlot == null)
        {
            _firstPieceSlot = passedPieceSlot;
            _audioSystem.PlayEffectSound(_selectPiece, false);
            return;
        }

        _secondPieceSlot = passedPieceSlot;

        // A pair is rejected only when the pieces differ in both type and color. For example, two
        // pieces of the same type but different colors may swap.
        if (_firstPieceSlot.HeldPiece.SetType != _secondPieceSlot.HeldPiece.SetType && _firstPieceSlot.HeldPiece.SetColor != _secondPieceSlot.HeldPiece.SetColor)
        {
            _audioSystem.PlayEffectSound(_selectPiece, false);
            _firstPieceSlot = null;
            _secondPieceSlot = null;
            return;
        }

        LockController.Instance.Lock(this);

        _audioSystem.PlayEffectSound(_swapPiece, false);

        // Raised for the one-second move so both pieces draw one step higher, and lowered again
        // when it ends.
        _firstPieceSlot.HeldPiece.MoveSortingOrder(true);
        _secondPieceSlot.HeldPiece.MoveSortingOrder(true);

        // Kept because the first slot's HeldPiece is overwritten before the second slot receives
        // it.
        MikePiece firstPiece = _firstPieceSlot.HeldPiece;

        _sequence.Append(_firstPieceSlot.HeldPiece.transform.DOMove(_secondPieceSlot.HeldPiece.transform.position, 1).SetEase(Ease.InOutSine));

        _sequence.Join(_secondPieceSlot.HeldPiece.transform.DOMove(firstPiece.transform.position, 1).SetEase(Ease.InOutSine));

        _sequence.OnComplete(() =>
        {

            _firstPieceSlot.HeldPiece.MoveSortingOrder(false);
            _secondPieceSlot.HeldPiece.MoveSortingOrder(false);

            _firstPieceSlot.HeldPiece = _secondPieceSlot.HeldPiece;
            _secondPieceSlot.HeldPiece = firstPiece;

            LockController.Instance.UnLock(this);

            _firstPieceSlot = null;
            _secondPieceSlot = null;

            _mikesStuffStage.SwapComplete();
        });
    }
}
