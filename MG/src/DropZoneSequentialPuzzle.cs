/*
 * Slot for one sequential stage. When its expected piece lands, it runs its action steps; once
 * they finish, it marks the stage complete and tells the parent interactive to advance.
 */
using System;
using UnityEngine;

public class DropZoneSequentialPuzzle : DropZoneBase
{
    [SerializeField] private DragObjectSequentialPuzzle _objectToWaitingFor;
    [SerializeField] private SequentialDragAndDropStage _stageOfDropZone;

    public DragObjectSequentialPuzzle ObjectToWaitingFor { get => _objectToWaitingFor; private set => _objectToWaitingFor = value; }
    public SequentialDragAndDropStage StageOfDropZone { get => _stageOfDropZone;}

    public event Action OnDropEventComplete;

    private void OnEnable()
    {
        // Subscribing to its own event makes OnCorrectDrop the completion callback handed to
        // Executor in ExecuteSteps, and OnDisable removes it again.
        OnDropEventComplete += OnCorrectDrop;
    }

    private void OnDisable()
    {
        OnDropEventComplete -= OnCorrectDrop;
    }

    public void ExecuteSteps()
    {
        Executor.Execute(ActionSteps, gameObject, OnDropEventComplete);
    }

    private void OnCorrectDrop()
    {
        // The stage records its completion flag, and the parent saves it, before OnStageCompleted
        // reads the flags. StageNumber is one-based, so stage 1 reports index 0.
        _stageOfDropZone.OnCorrectDrop.Invoke(this, true);
        _stageOfDropZone.InteractveParent.OnStageCompleted(_stageOfDropZone.StageNumber - 1);
    }
}
