/*
 * Takes an object automatically. An object with an OnClickEvent has its steps run unless the event
 * is already done. A small note controller uses its own Autoget instead. In both cases the step is
 * completed by a callback once that work finishes.
 */
using UnityEngine;
using Notes;

public class StepAutogetExecutor : IStepExecutor
{
    public void Execute(ActionStep toAutoget)
    {
        if (toAutoget.Obj != null && toAutoget.Obj.TryGetComponent(out OnClickEvent onClick))
        {
            if (!PlayerInfo.Instance.IsEventDone(toAutoget.Obj))
            {
                onClick.TurnInputOff();
                Executor.Execute(onClick.ActionSteps, toAutoget.Obj, () => { toAutoget.IsDone = true; });
            }
            else
            {
                // An event that is already done finishes the step at once, without running its
                // steps again.
                toAutoget.IsDone = true;
            }
        }
        else if (toAutoget.Obj != null && toAutoget.Obj.TryGetComponent(out SmallUniversalNoteController sunc))
        {
            sunc.Autoget(() => { toAutoget.IsDone = true; });
        }
        else
        {
            Debug.LogWarning("<color=red>StepAutogetExecutor:</color> provide a get-object.");
        }
    }
    public void Load(ActionStep toExecute)
    {
        Debug.LogWarning("Tried to load unsupported step action! " + GetType());
    }
}
