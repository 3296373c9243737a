/*
 * Marks a slot that accepts one configured DragObjectPuzzle. When that piece lands, the controller
 * snaps and records it, then the zone's own steps run.
 */
using System;
using UnityEngine;

public class DropZonePuzzle : DropZoneBase
{
    [SerializeField] private DragObjectPuzzle _objectToWaitingFor;
    [SerializeField] private InteractivePuzzle _puzzleController;

    public DragObjectPuzzle ObjectToWaitingFor { get => _objectToWaitingFor; private set => _objectToWaitingFor = value; }

    public event Action OnDropEventComplete;

    public void ExecuteSteps()
    {
        _puzzleController.CheckPosition(this, ObjectToWaitingFor);

        // The event is read here as a delegate value, so only handlers subscribed before this call
        // run when the steps finish.
        Executor.Execute(ActionSteps, gameObject, OnDropEventComplete);
    }
}
