/*
 * Runs the piece-placing stage. State keeps one flag per entry of _setPieces, in the same order,
 * and pieces report a placement through SetPieceState. BeginStage applies those flags to the
 * pieces. The stage completes 1.5 seconds after every piece that has a slot is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using MG.Base;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class AccidentPictureSecondStage : AMgStageController<AccidentPictureSecondStage.State>
{
    public class State : IMgStageState
    {
        public List<bool> piecesState;
    }
    [SerializeField] private List<AccidentPicturePiece> _setPieces;
    public override event Action<IMgStageState> OnStateUpdate;
    public override event Action OnStageCompleted;
    public override event Action OnStageFailed;

    public override void Init()
    {

    }

    public override IMgStageState GetDefaultState()
    {
        // The default state copies each piece's current PieceSet, so its length matches
        // _setPieces.
        var state = new State();
        state.piecesState = new List<bool>();
        foreach (var piece in _setPieces)
        {
            state.piecesState.Add(piece.PieceSet);
        }
        return state;
    }

    public override void BeginStage(Action onComplete)
    {
        gameObject.SetActive(true);

        for (int i = 0; i < _setPieces.Count; i++)
        {
            // piecesState is read by the same index as _setPieces, so the two lists must match in
            // order and length.
            if(_state.piecesState[i])
                _setPieces[i].SetPiece();
            else
                _setPieces[i].ResetPiece();
        }

        base.BeginStage(onComplete);
    }

    public override void SetVisibleForReset(bool isVisible, Action onComplete)
    {
        // Moves every piece home and clears its PieceSet, but leaves _state.piecesState as it was.
        foreach (var piece in _setPieces)
        {
            piece.ResetPiece();
        }
        onComplete?.Invoke();
    }

    public override void EndStage(Action onComplete)
    {
        gameObject.SetActive(false);
        base.EndStage(onComplete);
    }

    public override bool CheckWin()
    {
        // Pieces with no slot cannot be set and are not required. For example, three pieces where
        // one has no slot win once the other two are set.
        return _setPieces.All(x => (x.SetSlot == null || x.PieceSet));
    }

    public override IEnumerator Skip(bool isChained)
    {
        // SetPiece does not write _state, so skipping moves the pieces without changing the saved
        // flags.
        foreach (var piece in _setPieces)
        {
            piece.SetPiece();
        }

        yield return new WaitForSeconds(1.5f);

        if (CheckWin())
        {
            OnStageCompleted?.Invoke();
        }
    }

    public override void UpdateState(State state)
    {
        _state = state;
    }

    public void SetPieceState(AccidentPicturePiece piece)
    {
        // The piece must be in _setPieces, because its index selects which flag to set.
        _state.piecesState[_setPieces.FindIndex(i => i == piece)] = true;
        OnStateUpdate?.Invoke(_state);
        // The 1.5-second wait is longer than a piece's one-second move tween, so the last piece
        // has arrived by the time OnStageCompleted fires.
        if(CheckWin())
            StartCoroutine(SetPieceStateRoutine());
    }

    private IEnumerator SetPieceStateRoutine()
    {
        yield return new WaitForSeconds(1.5f);
        OnStageCompleted?.Invoke();
    }
}
