/*
 * A rotatable puzzle piece. A click on an unblocked piece raises OnMouseClick and tweens its z
 * rotation 60 degrees past the stored angle. When the tween completes, the rounded and wrapped
 * angle is written back into the PuzzlePieceInfo and OnRotationEnd is raised. RotationBlockState
 * means two things: the piece is busy during a tween, and the piece has been locked. The same flag
 * also sets the cursor type and whether the _correctAdd marker shows. Rotate only sets the flag,
 * so clearing it is left to whoever listens to OnRotationEnd.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace DorvaFen.mg_album_7.Scripts
{
    public class MgAlbumSevenPuzzlePiece : PointerEventsHandler
    {
        [SerializeField] private PuzzlePieceInfo _puzzlePieceInfo;
        [SerializeField] private PointerEnterHandler _pointerEnterHandler;
        [SerializeField] private Image _correctAdd;
        
        private const float ROTATION_DURATION = 0.5f;
        private const int ROTATION_ANGLE = 60;

        public event Action OnMouseClick;
        public event Action<MgAlbumSevenPuzzlePiece> OnRotationEnd;
        public PuzzlePieceInfo GetPuzzlePieceInfo => _puzzlePieceInfo;
        public float GetRotationDuration => ROTATION_DURATION;

        public void Init()
        {
            // Init applies the visuals for the flag without writing it, so it can run after
            // restored state has already set the flag.
            if (_puzzlePieceInfo.RotationBlockState)
            {
                _pointerEnterHandler.CursorType = CURSORTYPE.DEFAULT;
                
                if (_correctAdd != null)
                {
                    _correctAdd.gameObject.SetActive(true);
                }
                return;
            }
            else
            {
                _pointerEnterHandler.CursorType = CURSORTYPE.FINGER;
                
                if (_correctAdd != null)
                {
                    _correctAdd.gameObject.SetActive(false);
                }
            }
        }

        public void SetBlockRotationState(bool state)
        {
            // Same visuals as Init, but this also stores the flag in the shared info object.
            if (state)
            {
                _puzzlePieceInfo.RotationBlockState = true;
                _pointerEnterHandler.CursorType = CURSORTYPE.DEFAULT;
                if (_correctAdd != null)
                {
                    _correctAdd.gameObject.SetActive(true);
                }
            }
            else
            {
                _puzzlePieceInfo.RotationBlockState = false;
                _pointerEnterHandler.CursorType = CURSORTYPE.FINGER;
                if (_correctAdd != null)
                {
                    _correctAdd.gameObject.SetActive(false);
                }
            }
        }

        public void RotateToCorrectAngle()
        {
            Rotate(_puzzlePieceInfo.GetCorrectAngle);
        }
        
        public override void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
        {
            if (_puzzlePieceInfo.RotationBlockState)
            {
                return;
            }
            
            OnMouseClick?.Invoke();
            Rotate(_puzzlePieceInfo.CurrentAngle + ROTATION_ANGLE);
        }

        private void Rotate(float zAngle)
        {
            // Blocks further clicks and rotations until an OnRotationEnd listener clears the flag;
            // nothing in this class clears it.
            _puzzlePieceInfo.RotationBlockState = true;

            transform.DORotate(new Vector3(0f, 0f, zAngle), ROTATION_DURATION).OnComplete(() =>
            {
                // Reads back the real transform angle, which Unity reports in 0..360, and rounds
                // it so tween float error is removed: 59.9997 becomes 60. The wrap turns 360 into
                // 0.
                _puzzlePieceInfo.CurrentAngle = Mathf.RoundToInt(transform.eulerAngles.z) % 360;
                OnRotationEnd?.Invoke(this);
            });
        }
    }

    /// <summary>
    /// Plain data shared by reference between a piece and the stage state, so a change made through
    /// either one is visible to both.
    /// </summary>
    [Serializable]
    public class PuzzlePieceInfo
    {
        /// <summary>
        /// Degrees around z; after any completed rotation it lies in 0..359.
        /// </summary>
        public int CurrentAngle;
        public bool RotationBlockState;
        [SerializeField] private int _startAngle;
        
        /// <summary>
        /// A piece counts as solved at angle 0. With 60-degree steps, a start angle that is a
        /// multiple of 60 reaches 0 within five clicks.
        /// </summary>
        private const int CORRECT_ANGLE = 0;

        public int GetStartAngle => _startAngle;
        public int GetCorrectAngle => CORRECT_ANGLE;
    }
}
