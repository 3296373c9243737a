/*
 * A puzzle piece that turns 90 degrees around z on each click, using a DOTween rotation, while its
 * PuzzlePieceInfo tracks the current angle, the start angle and whether rotation is blocked. Each
 * rotation sets the block flag, so further clicks are ignored until a listener clears it. When the
 * tween ends, the piece stores its rounded angle and raises OnMouseClick so the owner can check
 * it. The static OnRotationStart fires whenever any piece starts turning. The cursor shows default
 * while the piece is blocked and a finger otherwise.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

namespace DorvaFen.mg_listmatching.Scripts
{
    [RequireComponent(typeof(PointerEnterHandler))]
    public class MgListMatchingPuzzlePiece : PointerEventsHandler
    {
        [SerializeField] private PuzzlePieceInfo _puzzlePieceInfo;

        /// <summary>
        /// Static, so one subscriber hears rotation starts from every piece and has to unsubscribe
        /// itself.
        /// </summary>
        public static Action OnRotationStart;

        public event Action<MgListMatchingPuzzlePiece> OnMouseClick;

        public PuzzlePieceInfo GetPuzzlePieceInfo => _puzzlePieceInfo;

        private PointerEnterHandler _pointerEnterHandler;

        private const float ROTATION_DURATION = 0.5f;
        public float GetRotationDuration => ROTATION_DURATION;

        private const int ROTATION_ANGLE = 90;

        private void Start()
        {
            _pointerEnterHandler = GetComponent<PointerEnterHandler>();
            // A piece that is already blocked in its info shows the default cursor from the start.
            if (_puzzlePieceInfo.RotationBlockState)
                _pointerEnterHandler.CursorType = CURSORTYPE.DEFAULT;
        }

        public void SetBlockRotationState(bool state)
        {
            // Passing false only restores the finger cursor and leaves RotationBlockState
            // unchanged.
            if (state)
            {
                _puzzlePieceInfo.RotationBlockState = true;
                _pointerEnterHandler.CursorType = CURSORTYPE.DEFAULT;
            }
            else
                _pointerEnterHandler.CursorType = CURSORTYPE.FINGER;
        }

        public void RotateToStartAngle()
        {
            // Sets the start angle at once, with no tween, and unblocks the piece.
            var targetPotation = transform.eulerAngles;
            targetPotation.z = _puzzlePieceInfo.StartAngle;
            transform.eulerAngles = targetPotation;
            _puzzlePieceInfo.RotationBlockState = false;
            _pointerEnterHandler.CursorType = CURSORTYPE.FINGER;

            _puzzlePieceInfo.CurrentAngle = _puzzlePieceInfo.StartAngle;
        }

        public void RotateToCorrectAngle(Action onComplete = null)
        {
            Rotate(_puzzlePieceInfo.GetCorrectAngle, ROTATION_DURATION, () => { onComplete?.Invoke(); });
        }

        public override void OnPointerClick(PointerEventData eventData)
        {
            if (_puzzlePieceInfo.RotationBlockState)
                return;

            // Example: at 270 this targets 360, and the completion handler then stores 0 after the
            // modulo.
            Rotate(_puzzlePieceInfo.CurrentAngle + ROTATION_ANGLE, ROTATION_DURATION);
        }

        private void Rotate(float zAngle, float duration, Action onComplete = null)
        {
            OnRotationStart?.Invoke();
            _puzzlePieceInfo.RotationBlockState = true;
            transform.DORotate(new Vector3(0, 0, zAngle), duration).OnComplete(() =>
            {
                // Rounded and wrapped to 0–359 so it compares exactly with the correct angle; for
                // example, a reading of 359.9 rounds to 360 and becomes 0.
                _puzzlePieceInfo.CurrentAngle = Mathf.RoundToInt(transform.eulerAngles.z) % 360;
                OnMouseClick?.Invoke(this);
                onComplete?.Invoke();
            });
        }
    }
}
