/*
 * Runs a swap puzzle stage where each slot must hold a piece matching its color and type. The
 * saved state lists, per slot, the index of its held piece in _mikePieces. SetState rebuilds that
 * list after each finished swap or reset and raises OnStateUpdate, and UpdateState puts the pieces
 * back from it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using MG.Base;
using Utilities;

public class MikesStuffStage : AMgStageController<MikesStuffStage.State>
{
    [SerializeField] private List<MikePieceSlots> _pieceSlots;

    [SerializeField] private List<MikePiece> _mikePieces;

    public override event Action OnStageFailed = () => { };

    public override event Action<IMgStageState> OnStateUpdate;
    public override event Action OnStageCompleted;

    [Serializable]
    public class State : IMgStageState
    {
        /// <summary>
        /// Slot-ordered indexes into _mikePieces; a piece missing from that list would be stored as
        /// -1.
        /// </summary>
        public List<int> piecePlacement;
    }

    public override void Init()
    {
    }

    public override IMgStageState GetDefaultState()
    {
        // Empty, so applying the default state moves nothing.
        return new State { piecePlacement = new List<int>() };
    }

    public override void BeginStage(Action onComplete)
    {
        onComplete?.Invoke();
    }

    public override void SetVisibleForReset(bool isVisible, Action onComplete)
    {
        LockController.Instance.Lock(this);

        // The last slot is handled apart so that only its tween unlocks, one second after the
        // reset starts. This expects at least one slot.
        int lastIndex = _pieceSlots.Count - 1;

        for (int index = 0; index < lastIndex; index++)
        {
            _pieceSlots[index].HeldPiece = _pieceSlots[index].InitialPiece;

            _pieceSlots[index].HeldPiece.transform.DOMove(_pieceSlots[index].transform.position, 1).SetEase(Ease.InOutSine); ;
        }

        _pieceSlots[lastIndex].HeldPiece = _pieceSlots[lastIndex].InitialPiece;

        _pieceSlots[lastIndex].HeldPiece.transform.DOMove(_pieceSlots[lastIndex].transform.position, 1).SetEase(Ease.InOutSine).OnComplete(() =>
        {
            LockController.Instance.UnLock(this);
        }); ;

        // The state is recorded and onComplete is called at once, before the pieces finish moving;
        // isVisible is not read.
        SetState();


        onComplete?.Invoke();
    }

    public override void EndStage(Action onComplete)
    {
        foreach (MikePieceSlots pS in _pieceSlots)
        {
            pS.InputEnabled = false;
        }

        onComplete?.Invoke();
    }

    public override bool CheckWin()
    {
        foreach (MikePieceSlots mps in _pieceSlots)
        {
            if (mps.SetColor != mps.HeldPiece.SetColor || mps.SetType != mps.HeldPiece.SetType)
            {
                return false;
            }
        }

        return true;
    }

    public override IEnumerator Skip(bool isChained)
    {
        StageComplete();

        // Waits past the one-second moves before checking the win.
        yield return new WaitForSeconds(1.5f);

        if (CheckWin())
        {
            OnStageCompleted?.Invoke();
        }
    }

    public override void UpdateState(State state)
    {
        _state = state;

        for (int index = 0; index < _state.piecePlacement.Count; index++)
        {
            int pieceIndex = _state.piecePlacement[index];
            MikePieceSlots pS = _pieceSlots[index];

            // Each stored index must be a valid position in _mikePieces.
            pS.HeldPiece = _mikePieces[pieceIndex];
            // The piece is placed instantly, by local position.
            pS.HeldPiece.transform.localPosition = pS.transform.localPosition;
        }
    }

    private void StageComplete()
    {
        foreach (MikePieceSlots pS in _pieceSlots)
        {
            pS.HeldPiece = pS.CorrectPiece;

            pS.HeldPiece.transform.DOMove(pS.transform.position, 1).SetEase(Ease.InOutSine); ;
        }
    }

    public void SwapComplete()
    {
        SetState();

        if(CheckWin())
        {
            OnStageCompleted?.Invoke();
        }
    }

    private void SetState()
    {
        // Rebuilt from scratch in slot order each time.
        _state.piecePlacement = new List<int>(_pieceSlots.Count);

        foreach (MikePieceSlots slot in _pieceSlots)
        {
            _state.piecePlacement.Add(_mikePieces.FindIndex(x => x == slot.HeldPiece));
        }

        OnStateUpdate?.Invoke(_state);
    }
}
