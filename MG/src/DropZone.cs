/*
 * A drop zone that waits for one specific DragObject. When that object is dropped here, the zone
 * runs its action steps through Executor and hands over a completion callback that raises
 * OnSaveEvent and then unsubscribes itself.
 */
using System;
using UnityEngine;

public class DropZone : DropZoneBase
{
    [SerializeField]
    private DragObject _objectToWaitingFor;
    
    public DragObject ObjectToWaitingFor { get => _objectToWaitingFor; private set => _objectToWaitingFor = value; }
   
    public virtual event Action OnDropEventComplete;
    public event Action<DropZone> OnSaveEvent;

    public virtual void ExecuteSteps()
    {
        OnDropEventComplete += SaveEvent;
        Executor.Execute(ActionSteps, gameObject, OnDropEventComplete);
    }

    private void SaveEvent()
    {
        OnSaveEvent?.Invoke(this);
        OnDropEventComplete -= SaveEvent;
    }
}
