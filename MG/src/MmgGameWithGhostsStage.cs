/*
 * Tracks the ghost game's stage count and its saved state. BeginStage resumes CurrentStage from
 * the last passed stage and shows matching check marks. MoveNextStage and Skip advance the stage,
 * store and publish the state, and raise completion once CurrentStage reaches MaxStages. Reset
 * clears the indicator and the stage count and runs the ResetAction that the manager installs.
 */
using System;
using System.Collections;
using MG.Base;
using UnityEngine;

public class MmgGameWithGhostsStage : AMgStageController<MmgGameWithGhostsStage.State>
{
    public class State : IMgStageState
    {
        public int lastPassedStage = 0;
    }

    public override event Action<IMgStageState> OnStateUpdate;
    public override event Action OnStageCompleted;
    public override event Action OnStageFailed;

    [field: SerializeField] public int MaxStages { get; set; }
    [SerializeField] MmgGameWithGhostStageIndicator _stageIndicator;

    public Action ResetAction { get; set; }
    public int CurrentStage { get; set; }

    public override void Init()
    {}

    public override IMgStageState GetDefaultState()
    {
        return new State { lastPassedStage = 0 };
    }

    public override void BeginStage(Action onComplete)
    {
        CurrentStage = _state.lastPassedStage;
        _stageIndicator.SetCheckMarks(CurrentStage);

        onComplete?.Invoke();
    }

    public override void SetVisibleForReset(bool isVisible, Action onComplete)
    {
        _stageIndicator.ResetIndicator();
        // Resetting leaves _state.lastPassedStage unchanged; only CurrentStage goes back to 0.
        CurrentStage = 0;
        ResetAction?.Invoke();

        onComplete?.Invoke();
    }

    public override void EndStage(Action onComplete)
    {
        onComplete?.Invoke();
    }

    public override bool CheckWin()
    {
        return CurrentStage >= MaxStages;
    }

    public override IEnumerator Skip(bool isChained = false)
    {
        // Skipping jumps straight to MaxStages and waits one second before reporting completion.
        CurrentStage = MaxStages;
        _stageIndicator.SetCheckMarks(CurrentStage);
        _state.lastPassedStage = CurrentStage;
        OnStateUpdate?.Invoke(_state);

        yield return new WaitForSeconds(1f);

        if (CheckWin())
            OnStageCompleted?.Invoke();
    }
    
    public override void UpdateState(State state)
    {
        _state = state;
    }

    public void MoveNextStage()
    {
        CurrentStage++;
        _stageIndicator.SetCheckMarks(CurrentStage);
        // After each advance lastPassedStage equals CurrentStage. Going from 1 to 2 stores 2, so a
        // resume starts at stage 2.
        _state.lastPassedStage = CurrentStage;
        OnStateUpdate?.Invoke(_state);
        if (CheckWin())
            OnStageCompleted?.Invoke();
    }
}
