/*
 * Runs a target-clicking stage. Each correct click empties the next bomb and shows the next crack,
 * and each wrong click undoes the most recent such step. All progress is one counter,
 * lastPassedCrack, which indexes the bombs, the cracks and the per-bomb step lists in parallel;
 * the stage is won once it reaches _crackCount. BeginStage replays a restored counter onto the
 * scene, and a reset refills every bomb and hides every crack.
 */
using System;
using System.Collections.Generic;
using MG.Base;
using UnityEngine;

/// <summary>
/// Wraps a step list so that each bomb can hold its own list inside a serialized array.
/// </summary>
[Serializable]
public class BombsStepsContainer
{
    public List<ActionStep> Steps;
}

public class MgMarksmanshipFirstStage : AMgStageController<MgMarksmanshipFirstStage.State>
{
    [SerializeField] private int _crackCount;
    [SerializeField] private List<MgMarksmenshipBomb> _setBombs;
    [SerializeField] private List<MgMarksmenshipCrack> _setCracks;
    [SerializeField] private List<MgMarksmenshipTarget> _setTargets;
    /// <summary>
    /// Entry k runs when crack k is passed, so the array needs at least _crackCount entries.
    /// </summary>
    [SerializeField] private BombsStepsContainer[] _bombStepsContainers;
    [SerializeField] private List<ActionStep> _correctActionSteps;
    [SerializeField] private List<ActionStep> _wrongActionSteps;

    public override event Action<IMgStageState> OnStateUpdate;
    public override event Action OnStageCompleted;
    public override event Action OnStageFailed;

    #region API

    public override void Init()
    {
        foreach (MgMarksmenshipTarget target in _setTargets)
        {
            target.OnMouseClick += CheckClick;
        }
    }


    public override IMgStageState GetDefaultState()
    {
        State state = new State
        {
            lastPassedCrack = 0
        };

        return state;
    }

    public override void BeginStage(Action onComplete)
    {
        // Replays a saved counter: with lastPassedCrack 2, bombs 0 and 1 are emptied and cracks 0
        // and 1 are shown before the stage starts.
        for (int i = 0; i < _state.lastPassedCrack; i++)
        {
            _setBombs[i].SetEmpty();
            _setCracks[i].gameObject.SetActive(true);
        }
        base.BeginStage(onComplete);
    }

    public override void SetVisibleForReset(bool isVisible, Action onComplete)
    {
        // The loop runs over the cracks but also indexes the bombs, so _setBombs must be at least
        // as long as _setCracks.
        for (int i = 0; i < _setCracks.Count; i++)
        {
            _setBombs[i].Reset();
            _setCracks[i].gameObject.SetActive(false);
        }
        onComplete?.Invoke();
    }

    public override bool CheckWin()
    {
        return _state.lastPassedCrack >= _crackCount;
    }

    #endregion

    #region Private Methods

    public override System.Collections.IEnumerator Skip(bool isChained)
    {
        for (int i = 0; i < _setCracks.Count; i++)
        {
            _setBombs[i].SetEmpty();
            _setCracks[i].gameObject.SetActive(true);
        }

        _state.lastPassedCrack = _crackCount;
        OnStateUpdate?.Invoke(_state);

        // Waits one second after every crack is shown, then completes the stage.
        yield return new WaitForSeconds(1f);
        if (CheckWin())
            OnStageCompleted?.Invoke();
    }

    public override void UpdateState(State state)
    {
        _state = state;
    }

    private void CheckClick(MgMarksmenshipTarget target)
    {
        if (target.IsCorrect)
        {
            MoveNext();
        }
        else
        {
            ResetLast();
        }
    }

    private void MoveNext()
    {
        Executor.Execute(_correctActionSteps);
        // Reads the counter before the increment, so passing the first crack runs the steps in
        // container 0.
        Executor.Execute(_bombStepsContainers[_state.lastPassedCrack].Steps);

        _setBombs[_state.lastPassedCrack].SetEmpty();
        _setCracks[_state.lastPassedCrack].gameObject.SetActive(true);
        _state.lastPassedCrack++;

        OnStateUpdate?.Invoke(_state);

        if (CheckWin())
            OnStageCompleted?.Invoke();
    }

    private void ResetLast()
    {
        // A wrong click with nothing passed does nothing, and the wrong-click steps do not run.
        if (_state.lastPassedCrack <= 0)
        {
            return;
        }
        Executor.Execute(_wrongActionSteps);

        // Decrements first so that the index points at the last passed pair: from 3 it refills
        // bomb 2 and hides crack 2.
        _state.lastPassedCrack--;
        _setBombs[_state.lastPassedCrack].Reset();
        _setCracks[_state.lastPassedCrack].gameObject.SetActive(false);
        OnStateUpdate?.Invoke(_state);
    }

    #endregion

    public class State : IMgStageState
    {
        public int lastPassedCrack;
    }
}
