/*
 * Runs a placement puzzle stage whose saved state is one point index per piece. Init links each
 * piece to this stage and records the starting layout once. UpdateState restores a saved layout by
 * moving the pieces. Every point change a piece makes comes back through UpdatePointState, which
 * raises OnStateUpdate and checks for a win. DraggingPiece tracks the single piece being carried,
 * and InterruptDrag clears it when the stage hides, skips or completes.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using MG.Base;

public class MgMilvertonsFearsFirstStage : AMgStageController<MgMilvertonsFearsFirstStage.State>
{
    [Serializable]
    public class State : IMgStageState
    {
        /// <summary>
        /// One entry per piece, in _setPieces order: the index of its point in _setPoints, or -1
        /// when it sits on no point.
        /// </summary>
        public int[] PiecePointIndexes;
    }


    [SerializeField] private CanvasGroup _canvasGroup;
    [SerializeField] private Transform _dragPieceRoot;
    [SerializeField] private MgMilvertonsFearsPiece[] _setPieces;
    [SerializeField] private MgMilvertonsFearsPoint[] _setPoints;

    [SerializeField] private AudioClip _beginDragSfx;
    [SerializeField] private AudioClip _endDragSfx;

    private MgMilvertonsFearsPiece _draggingPiece;

    /// <summary>
    /// The starting layout, filled once from the pieces' serialized points and copied out by
    /// GetDefaultState.
    /// </summary>
    private int[] _defaultState;

    public override event Action<IMgStageState> OnStateUpdate;
    public override event Action OnStageCompleted;
    public override event Action OnStageFailed;

    public MgMilvertonsFearsPiece DraggingPiece
    {
        get => _draggingPiece;
        // Plays the begin sound on pickup and the end sound whenever a piece was being carried, so
        // a direct switch from one piece to another plays both.
        set
        {
            if (value != null)
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_beginDragSfx);

            if (_draggingPiece != null)
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_endDragSfx);

            _draggingPiece = value;
        }

    }


    public override void Init()
    {
        foreach (MgMilvertonsFearsPiece piece in _setPieces)
        {
            piece.Stage = this;
            piece.Initialize(_dragPieceRoot);
        }

        // Filled only on the first Init, so later calls keep the first recorded layout.
        if (_defaultState == null)
        {
            _defaultState = new int[_setPieces.Length];

            for (int i = 0; i < _setPieces.Length; i++)
            {
                MgMilvertonsFearsPiece piece = _setPieces[i];
                _defaultState[i] = piece.CurrentPoint == null ? -1 : Array.IndexOf(_setPoints, _setPieces[i].CurrentPoint);
            }
        }
    }

    public override IMgStageState GetDefaultState()
    {
        return new State
        {
            PiecePointIndexes = _defaultState.ToArray()
        };
    }

    public override void UpdateState(State state)
    {
        // Assigned before the loop because each moved piece writes its new index back into _state
        // through UpdatePointState.
        _state = state;

        for (int i = 0; i < _setPieces.Length; i++)
        {
            int pointIndex = _state.PiecePointIndexes[i];
            // For -1 the piece gets null, which SetCurrentAndMove turns into the piece's initial
            // point.
            bool placed = pointIndex != -1;

            MgMilvertonsFearsPoint point = placed ? _setPoints[pointIndex] : null;

            _setPieces[i].SetCurrentAndMove(point, false);
        }

        if (CheckWin())
            StageEndSequence();
    }

    public override void SetVisibleForReset(bool isVisible, Action onComplete = null)
    {
        // The drag is dropped before hiding so no piece keeps following the cursor during the 0.5
        // s fade.
        if (!isVisible)
            InterruptDrag();

        _canvasGroup.DOFade(isVisible ? 1 : 0, 0.5f).OnComplete(() =>
        {
            onComplete?.Invoke();
        });
    }

    public override bool CheckWin()
    {
        foreach (MgMilvertonsFearsPiece piece in _setPieces)
        {
            // Pieces without a correct point are ignored, so a stage where no piece has one counts
            // as won.
            if (!piece.IsCorrect && piece.CorrectPoint != null)
                return false;
        }

        return true;
    }

    public override IEnumerator Skip(bool isChained)
    {
        LockController.Instance.Lock(this);
        InterruptDrag();

        foreach (MgMilvertonsFearsPiece piece in _setPieces)
        {
            piece.SetCorrectFromSkip();
        }

        yield return new WaitForSeconds(MgMilvertonsFearsPiece.SNAP_DURATION);
        LockController.Instance.UnLock(this);

        if (CheckWin())
        {
            StageEndSequence();
        }
    }

    private void StageEndSequence()
    {
        InterruptDrag();
        OnStageCompleted?.Invoke();
    }

    public void UpdatePointState(MgMilvertonsFearsPiece piece, MgMilvertonsFearsPoint point)
    {
        int pieceIndex = Array.IndexOf(_setPieces, piece);
        int pointIndex = Array.IndexOf(_setPoints, point);

        // A null point gives IndexOf -1, the same "not placed" marker the state uses.
        _state.PiecePointIndexes[pieceIndex] = pointIndex;

        OnStateUpdate?.Invoke(_state);

        if (CheckWin())
            StageEndSequence();
    }

    public MgMilvertonsFearsPoint GetClosestPoint(Transform passedPoint)
    {
        // The first point starts as the candidate even if it is unselectable. Only a strictly
        // closer selectable point replaces it, so ties keep the earlier one.
        MgMilvertonsFearsPoint selectedPoint = _setPoints[0];
        float closestDistance = Vector3.Distance(passedPoint.transform.localPosition, selectedPoint.transform.localPosition);

        foreach (MgMilvertonsFearsPoint iPoint in _setPoints)
        {
            if (!iPoint.IsSelectable)
                continue;

            float distance = Vector3.Distance(passedPoint.transform.localPosition, iPoint.transform.localPosition);

            if (distance < closestDistance)
            {
                selectedPoint = iPoint;
                closestDistance = distance;
            }
        }

        return selectedPoint;
    }

    public MgMilvertonsFearsPiece GetPieceInPoint(MgMilvertonsFearsPoint point) => _setPieces.FirstOrDefault(piece => piece.CurrentPoint == point);

    private void InterruptDrag()
    {
        if (_draggingPiece == null)
            return;

        // The drag coroutine runs on the piece itself, so it is stopped there. The field is
        // cleared directly, which skips the setter's end sound.
        foreach (var piece in _setPieces)
        {
            piece.StopAllCoroutines();
        }

        _draggingPiece = null;
    }
}
