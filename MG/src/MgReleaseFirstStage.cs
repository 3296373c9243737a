/*
 * Runs the release stage, in which players slide board rows so that every axe can drop to the
 * bottom row together. The state stores the grid and the shared axe height. BeginStage rebuilds
 * the board from that state, and axes call CheckAxes after each fall. Axes landing at different
 * heights fail the stage. All axes on the bottom row win it, after which they drop one more step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MG.Base;
using UnityEngine;

public class MgReleaseFirstStage : AMgStageController<MgReleaseFirstStage.State>
{
    public class State : IMgStageState
    {
        /// <summary>
        /// The board grid. While playing it is the board's own array, not a copy.
        /// </summary>
        public bool[,] boardState;
        /// <summary>
        /// The height all axes share, where -1 means above the board.
        /// </summary>
        public int axeY;
    }

    [SerializeField] private MgReleaseBoard _setBoard;
    [SerializeField] private List<MgReleaseAxe> _setAxes;

    [SerializeField] private AudioClip _leftButton;
    [SerializeField] private AudioClip _rightButton;
    [SerializeField] private AudioClip _axeFall;

    public AudioClip GetLeftButton { get => _leftButton; }
    public AudioClip GetRightButton { get => _rightButton; }
    public AudioClip GetAxeFall { get => _axeFall; }

    public override event Action<IMgStageState> OnStateUpdate;
    public override event Action OnStageCompleted;
    public override event Action OnStageFailed;

    public override void Init()
    {
        _setBoard.RightButton = _rightButton;
        _setBoard.LeftButton = _leftButton;
    }

    public void CheckAxes()
    {
        // After a win the axes sit at Y = Rows, so further landings are ignored.
        if (_setAxes[0].Y >= _setBoard.Rows)
        {
            return;
        }
        foreach (var axe in _setAxes)
        {
            // Every axe must stand at the same height as the first one, otherwise the stage fails
            // immediately.
            if (axe.Y != _setAxes[0].Y)
            {
                OnStageFailed?.Invoke();
                Debug.Log("Game Failed");
                return;
            }
        }
        _state.boardState = _setBoard.CustomCellDrawing;
        _state.axeY = _setAxes[0].Y;
        OnStateUpdate?.Invoke(_state);
        if (!CheckWin())
        {
            return;
        }

        // The extra step takes Y from Rows-1 to Rows. This is the height the early return above
        // tests for.
        foreach (var axe in _setAxes)
        {
            axe.transform.DOMove(axe.transform.position + Vector3.down * _setBoard.Scaler, 1f);
            axe.Y++;
        }

        OnStageCompleted?.Invoke();
    }

    public override IMgStageState GetDefaultState()
    {
        return new State()
        {
            boardState = _setBoard.CustomCellDrawing.Clone() as bool[,],
            axeY = -1
        };
    }

    public override void BeginStage(Action onComplete)
    {
        // The board works on a copy, so moving rows does not change the stored state until
        // CheckAxes writes it back.
        _setBoard.CustomCellDrawing = _state.boardState.Clone() as bool[,];
        foreach (var axe in _setAxes)
        {
            axe.Y = _state.axeY;
            if (_state.axeY >= 0)
            {
                // Offsets from the current transform position. For example, axeY = 2 moves the axe
                // down 3 scale steps from the row above the board.
                axe.transform.position += Vector3.down * _setBoard.Scaler * (axe.Y + 1);
            }
        }
        // A saved win is shown with the axes one step lower, matching the extra drop in CheckAxes.
        if (CheckWin())
        {
            foreach (var axe in _setAxes)
            {
                axe.transform.position += Vector3.down * _setBoard.Scaler;
            }
        }
        _setBoard.FillBoard();
        base.BeginStage(onComplete);
    }

    public override void SetVisibleForReset(bool isVisible, Action onComplete)
    {
        foreach (var axe in _setAxes)
        {
            axe.Reset();
        }
        _setBoard.Reset();
        foreach (var row in _setBoard.BlockRows)
        {
            row.RowLocked = false;
        }
        // Tweens are started but not awaited, so the callback runs at once.
        onComplete?.Invoke();
    }

    public override bool CheckWin()
    {
        foreach (var axe in _setAxes)
        {
            // Every axe must be on the bottom row, Rows-1.
            if (axe.Y < _setBoard.Rows - 1)
            {
                return false;
            }
        }
        return true;
    }

    public override IEnumerator Skip(bool isChained)
    {
        LockController.Instance.Lock(this);
        foreach (var axe in _setAxes)
        {
            // Each axe's target is absolute, measured from InitialPosition. With Rows = 4 that is
            // Y = 3, which is 4 scale steps below its start.
            axe.Y = _setBoard.Rows - 1;
            axe.transform.DOMove(axe.InitialPosition + Vector3.down * (_setBoard.Scaler * (axe.Y + 1)), 1f);
        }
        yield return new WaitForSeconds(1f);
        LockController.Instance.UnLock(this);

        if (!CheckWin())
        {
            yield break;
        }

        StaticInstance<AudioSystem>.Instance.PlayEffectSound(_axeFall, false, 1f, 1f);

        // The same final drop as a normal win, taking Y to Rows.
        foreach (var axe in _setAxes)
        {
            axe.transform.DOMove(axe.transform.position + Vector3.down * _setBoard.Scaler, 1f);
            axe.Y++;
        }
        yield return new WaitForSeconds(1f);

        OnStageCompleted?.Invoke();
        yield return null;
    }

    public override void UpdateState(State state)
    {
        _state = state;
    }
}
