/*
 * Describes one stage of the sequential drag-and-drop: its piece, its slot, its own wrong-drop
 * steps, and the load event used when restoring progress. Each time the stage is enabled, it finds
 * its parent interactive, fades its piece in, and subscribes CompleteStage to OnCorrectDrop. The
 * slot invokes OnCorrectDrop after a correct drop.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SequentialDragAndDropStage : MonoBehaviour
{
    /// <summary>
    /// One-based, so the parent's arrays are indexed with _stageNumber - 1.
    /// </summary>
    [SerializeField] private int _stageNumber = 1;
    [SerializeField] private DragObjectSequentialPuzzle _puzzlePiece;
    [SerializeField] private DropZoneSequentialPuzzle _puzzleSlot;
    [SerializeField] private List<ActionStep> _wrongDragStepForStage;
    [SerializeField] private Actions.OnEnableLoadEvent _eventForLoading;

    private InteractiveSequentialDragAndDrop _intractiveParent;
    private bool _isStageComplete;
    public EventHandler<bool> OnCorrectDrop;
    public DragObjectSequentialPuzzle PuzzlePiece { get => _puzzlePiece; }
    public DropZoneSequentialPuzzle PuzzleSlot { get => _puzzleSlot; }
    public List<ActionStep> WrongDragStepsForStage { get => _wrongDragStepForStage; }
    public int StageNumber { get => _stageNumber; }
    public InteractiveSequentialDragAndDrop InteractveParent { get => _intractiveParent; }
    public bool IsStageComplete { get => _isStageComplete; }
    public Actions.OnEnableLoadEvent EventForLoading { get => _eventForLoading; }

    private void OnEnable()
    {
        _intractiveParent = GetComponentInParent<InteractiveSequentialDragAndDrop>();
        _puzzlePiece.Init();
        OnCorrectDrop += CompleteStage;
    }

    private void OnDisable()
    {
        OnCorrectDrop -= CompleteStage;
    }

    public void ExecuteStageWrongSteps()
    {
        // The parent's flag decides whether this stage's own steps or the shared wrong steps play.
        if (_intractiveParent.AreWrongStepsOnEachStage)
        {
            Executor.Execute(_wrongDragStepForStage, gameObject);
        }
        else
        {
            _intractiveParent.ExecuteWrongSteps();
        }
    }

    private void CompleteStage(object sender, bool isComplete)
    {
        // Stored locally and then pushed to the parent, which writes it into the saved state and
        // saves.
        _isStageComplete = isComplete;
        _intractiveParent.UpdateStagesState(_stageNumber - 1, _isStageComplete);
    }
}
