/*
 * Runs a drag-and-drop interactive split into stages that are shown one at a time. The state holds
 * the zero-based index of the current stage and one completion flag per stage. Once
 * GetDefaultState or LoadState has run, _stageCompleteState and _interactiveState.StagesState are
 * the same array. Stages report back through UpdateStagesState, which sets and saves a flag, and
 * through OnStageCompleted, which wins when every flag is true or else hides the finished stage
 * and shows the next. _areWrongStepsOnEachStage chooses between each stage's own wrong-drop steps
 * and the shared _wrongDragSteps.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Interactives;

public class InteractiveSequentialDragAndDrop : InteractiveWithState<InteractiveSequentialDragAndDrop.State>
{
    [SerializeField] private List<SequentialDragAndDropStage> _interactiveStages;
    [SerializeField] private List<ActionStep> _wrongDragSteps;
    [SerializeField] private bool _areWrongStepsOnEachStage;

    private int _currentInteractiveStage;
    private State _interactiveState;
    private bool[] _stageCompleteState;

    public bool AreWrongStepsOnEachStage { get => _areWrongStepsOnEachStage; }

    protected override void OnEnable()
    {
        base.OnEnable();

        // _interactiveState is assigned only in GetDefaultState and LoadState, so one of them must
        // have run before this point.
        _currentInteractiveStage = _interactiveState.CurrentStage;
        _interactiveStages[_interactiveState.CurrentStage].gameObject.SetActive(true);
    }

    public void OnStageCompleted(int stageCompleted)
    {
        _stageCompleteState[stageCompleted] = true;
        // On a win, the current stage index is neither advanced nor saved again.
        if (CheckWin()) { Win(); return; }

        // Example: stage index 1 completes without a win, so the current index becomes 2 and is
        // saved, stage 1 is hidden and stage 2 is shown.
        _currentInteractiveStage = stageCompleted = stageCompleted + 1;
        _interactiveState.CurrentStage = _currentInteractiveStage;
        SaveState();
        _interactiveStages[_currentInteractiveStage - 1].gameObject.SetActive(false);
        _interactiveStages[_currentInteractiveStage].gameObject.SetActive(true);
    }

    public void ExecuteWrongSteps()
    {
        Executor.Execute(_wrongDragSteps, gameObject);
    }

    public void UpdateStagesState(int stageIndex, bool stateOfStage)
    {
        _stageCompleteState[stageIndex] = stateOfStage;
        _interactiveState.StagesState[stageIndex] = stateOfStage;
        SaveState();
    }

    public override List<GameObject> GetHintObject()
    {
        List<GameObject> hintObject = new List<GameObject>();

        var currentInteractiveStage = _interactiveStages[_currentInteractiveStage];

        hintObject.Add(currentInteractiveStage.PuzzlePiece.gameObject);
        hintObject.Add(currentInteractiveStage.PuzzleSlot.gameObject);

        return hintObject;
    }

    protected override bool CheckWin()
    {
        // True only when the array is non-empty and every flag is true; [true, false, true] stops
        // at the second entry and returns false.
        bool result = false;

        if (_stageCompleteState == null)
        {
            return false;
        }

        foreach (var item in _stageCompleteState)
        {
            if (item)
            {
                result = true;
            }
            else
            {
                result = false;
                break;
            }
        }

        return result;
    }

    protected override State GetDefaultState()
    {
        // Uses whatever _currentInteractiveStage holds, which is 0 on a fresh instance.
        State state = new State(_currentInteractiveStage, InitializeStagesStates());
        _interactiveState = state;
        return state;
    }

    protected override void LoadState()
    {
        _interactiveState = _state;
        _currentInteractiveStage = _interactiveState.CurrentStage;
        _stageCompleteState = _interactiveState.StagesState;

        // A finished interactive skips rebuilding its stages.
        if (CheckWin())
        {
            return;
        }

        StartCoroutine(LoadStages());
    }

    private IEnumerator LoadStages()
    {
        // Turns on the load events of all stages before the current one; for current index 0, none
        // are turned on.
        EnabledLoadEventsForStages(_currentInteractiveStage);

        foreach (var stage in _interactiveStages)
        {
            stage.gameObject.SetActive(false);
        }

        _interactiveStages[_interactiveState.CurrentStage].gameObject.SetActive(true);

        yield return new WaitForSeconds(0.5f);
    }

    protected override void Win()
    {
        WinAction.SetActive(true);
    }

    private bool[] InitializeStagesStates()
    {
        _stageCompleteState = new bool[_interactiveStages.Count];
        // Copies each stage's IsStageComplete except the last stage's, whose entry stays false.
        for (int i = 0; i < _interactiveStages.Count - 1; i++)
        {
            _stageCompleteState[i] = _interactiveStages[i].IsStageComplete;
        }
        return _stageCompleteState;
    }

    private void EnabledLoadEventsForStages(int stageToLoadUpTo)
    {
        if (stageToLoadUpTo >= 1)
        {
            for (int i = 0; i < stageToLoadUpTo; i++)
            {
                _interactiveStages[i].EventForLoading.gameObject.SetActive(true);
            }

        }
    }

    public class State
    {
        public int CurrentStage;
        public bool[] StagesState;

        public State(int stage, bool[] stateOfStages)
        {
            CurrentStage = stage;
            StagesState = stateOfStages;
        }
    }
}
