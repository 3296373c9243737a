/*
 * Records an event as done in PlayerInfo. When Bool is set, the event is an inventory-zone event
 * and String2 names its inventory item.
 */
using UnityEngine;

public class StepSaveActionExecutor : IStepExecutor
{
    public void Execute(ActionStep toSave)
    {
        // String1 is always required and String2 only when Bool is set; when either check fails,
        // the step stays pending.
        if (string.IsNullOrEmpty(toSave.String1) || (toSave.Bool && string.IsNullOrEmpty(toSave.String2)))
        {
            Log.Warning(Log.LogType.TechDesign, "Provide an event name to save and inv name if it's an invZone-event");
            return;
        }

        // When Bool is false, the item argument is null even if String2 holds text.
        PlayerInfo.Instance.SetEventDone(toSave.String1, toSave.Bool ? toSave.String2 : null, true);

        toSave.IsDone = true;
    }

    public void Load(ActionStep toExecute)
    {
        Log.Warning(Log.LogType.Developer, "Tried to load unsupported step action!");
    }
}
