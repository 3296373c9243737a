/*
 * Controls the connected-points stage, and the points call back into it after each cursor move. It
 * copies every point's IsSet and the cursor's point index into _state, raises OnStateUpdate, and
 * resets the board when a move leads nowhere. UpdateState restores that state, and BeginStage then
 * snaps the cursor to the restored point.
 */
using MG.Base;
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

///<summary>
/// This is the new escape traps logic for the stage
/// Stage Controller MANAGES the SAVE and LOAD of points and SET and RESET the point visuals
///</summary>

public class NewEscapeTrapStage : AMgStageController<NewEscapeTrapStage.State>
{
    [SerializeField]
    private List<EscapeTrapNewPoint> _setPoints;
    [SerializeField]
    private EscapeTrapNewCursor _setCursor;

    public override event Action OnStageCompleted;
    public override event Action<IMgStageState> OnStateUpdate;
    public override event Action OnStageFailed = () => { };

    public bool HasAvailable()
    {
        foreach (var point in _setPoints)
        {
            if (!point.IsSet)
            {
                return true;
            }
        }
        return false;
    }

    public void ResetPoints()
    {
        // The first listed point is left as it is, and all others are unset.
        for (int i = 1; i < _setPoints.Count; i++)
        {
            _setPoints[i].SetPointState(false);
        }

        // ResetCursor sets the cursor's point at once and only tweens the transform, so SetState
        // below already records the reset position.
        _setCursor.ResetCursor();

        SetState();
    }

    public void SetState()
    {
        for (int i = 0; i < _setPoints.Count; i++)
        {
            // completedList must hold at least one entry per point, as GetDefaultState builds it.
            _state.completedList[i] = _setPoints[i].IsSet;
        }

        _state.lastPosition = _setPoints.FindIndex(x => x == _setCursor.SetPoint);

        OnStateUpdate?.Invoke(_state);
    }

    public override void Init() { }

    public override IMgStageState GetDefaultState()
    {
        State state = new State();

        foreach (var point in _setPoints)
        {
            state.completedList.Add(false);
        }

        state.lastPosition = 0;

        return state;
    }

    public override void BeginStage(Action onComplete)
    {
        _setCursor.transform.position = _setCursor.SetPoint.transform.position;

        base.BeginStage(onComplete);
    }

    public override void SetVisibleForReset(bool isVisible, Action onComplete)
    {
        // Resets the board and calls onComplete at once, without waiting for the cursor tween.
        ResetPoints();
        onComplete?.Invoke();
    }

    public override void EndStage(Action onComplete)
    {
        gameObject.SetActive(false);
        base.EndStage(onComplete);
    }

    public void WinStage()
    {
        if (CheckWin())
        {
            OnStageCompleted?.Invoke();
        }
    }

    public override bool CheckWin() //Last point has been set, and all other points are set too.
    {
        if (!_setCursor.SetPoint.IsLast)
        {
            return false;
        }

        foreach (var point in _setPoints)
        {
            if (point.IsSet)
            {
                continue;
            }
            return false;
        }
        return true;
    }

    public override IEnumerator Skip(bool isChained)
    {
        // Index 0 is not touched here, so CheckWin after the wait passes only if the first point
        // is already set; if several points are IsLast, the cursor ends on the later one.
        for (int i = 1; i < _setPoints.Count; i++)
        {
            var point = _setPoints[i];
            point.SetPointState(true);

            if (point.IsLast)
            {
                _setCursor.SetPoint = point;
                _setCursor.transform.DOMove(point.transform.position, 1.0f);
            }
        }

        yield return new WaitForSeconds(1f);

        if (CheckWin())
        {
            if (OnStageCompleted != null)
            {
                OnStageCompleted();
            }
        }
    }

    public override void UpdateState(State state)
    {
        _state = state;
        // Only true entries from index 1 are applied, so points already set stay set; the cursor's
        // transform is not moved here, and BeginStage snaps it.
        for (int i = 1; i < _setPoints.Count; i++)
        {
            if (_state.completedList[i])
            {
                _setPoints[i].SetPointState(true);
            }
        }
        _setCursor.SetPoint = _setPoints[_state.lastPosition];

    }

    public class State : IMgStageState
    {
        /// <summary>
        /// Index into _setPoints of the cursor's point; completedList runs parallel to _setPoints.
        /// </summary>
        public int lastPosition;
        public List<bool> completedList = new List<bool>();
    }

 
}
