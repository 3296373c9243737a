/*
 * Swaps pieces between slots in two clicks. The first click stores a slot, a repeat click on the
 * same slot is ignored, and the second click either cancels or swaps. With _typeSensitive set,
 * pieces that share neither their X nor their Y index are not swapped and the selection clears.
 * Otherwise both pieces move to the front layer and tween into each other's place over one second.
 * They are then reparented, their HeldPiece references are exchanged and the stage is notified
 * through SwapComplete, with input locked for the whole swap.
 */
using DG.Tweening;
using UnityEngine;

namespace DorvaFen.mmg_curiosities.Scripts
{
    public class PieceManager : MonoBehaviour
    {
        public MmgCuriositiesStage SetStage { get; set; }

        [SerializeField] private Transform _frontLayer = null;
        [SerializeField] private Transform _pieceLayer = null;
        [SerializeField] private AudioClip _selectPiece = null;
        [SerializeField] private AudioClip _swapPiece = null;
        [SerializeField] private bool _typeSensitive = false;

        private AudioSystem _audioSystem;

        private Slot _firstPieceSlot = null;
        private Slot _secondPieceSlot = null;
        private Sequence _sequence;

        private void Start()
        {
            _audioSystem = StaticInstance<AudioSystem>.Instance;
        }

        public void SwapPieces(Slot passedPieceSlot)
        {
            // A new sequence is created on every click, but only a swap appends tweens to it.
            _sequence = DOTween.Sequence();

            if (_firstPieceSlot == null)
            {
                _firstPieceSlot = passedPieceSlot;
                _audioSystem.PlayEffectSound(_selectPiece, false, 1f, 1f);
                return;
            }

            if (_firstPieceSlot == passedPieceSlot)
            {
                return;
            }

            _secondPieceSlot = passedPieceSlot;

            // With type sensitivity on, a swap needs the pieces to share a row or a column index;
            // otherwise only the select sound plays.
            if (_typeSensitive && _firstPieceSlot.HeldPiece.XIndex != _secondPieceSlot.HeldPiece.XIndex && _firstPieceSlot.HeldPiece.YIndex != _secondPieceSlot.HeldPiece.YIndex)
            {
                _audioSystem.PlayEffectSound(_selectPiece, false, 1f, 1f);
                _firstPieceSlot = null;
                _secondPieceSlot = null;
                return;
            }

            // Blocks further clicks until OnComplete unlocks, so the two stored slots cannot
            // change mid-swap.
            LockController.Instance.Lock(this);

            _audioSystem.PlayEffectSound(_swapPiece, false, 1f, 1f);

            _firstPieceSlot.HeldPiece.transform.SetParent(_frontLayer);
            _secondPieceSlot.HeldPiece.transform.SetParent(_frontLayer);

            // Kept before the swap, because the first slot's HeldPiece is overwritten in
            // OnComplete.
            var firstPiece = _firstPieceSlot.HeldPiece;
            _sequence.Append(_firstPieceSlot.HeldPiece.transform.DOMove(_secondPieceSlot.HeldPiece.transform.position, 1f).SetEase(Ease.InOutSine));
            _sequence.Join(_secondPieceSlot.HeldPiece.transform.DOMove(firstPiece.transform.position, 1f).SetEase(Ease.InOutSine));
            

            _sequence.OnComplete(() =>
            {
                _firstPieceSlot.HeldPiece.transform.SetParent(_pieceLayer);
                _secondPieceSlot.HeldPiece.transform.SetParent(_pieceLayer);

                // Slot references change only after the tween, so both slots keep their old pieces
                // during the movement.
                _firstPieceSlot.HeldPiece = _secondPieceSlot.HeldPiece;
                _secondPieceSlot.HeldPiece = firstPiece;

                LockController.Instance.UnLock(this);

                _firstPieceSlot = null;
                _secondPieceSlot = null;

                SetStage.SwapComplete();
            });
        }
    }
}
