/*
 * Plays the cutscene from the CutsceneController on the step's object and completes the step when
 * the controller calls back at the end. Load calls LoadTasks on the controller instead and
 * completes at once. Both methods log and leave the step pending when the object or controller is
 * missing.
 */
using Cutscenes;
using UnityEngine;

public class StepShowCutsceneExecutor : IStepExecutor
{
    public void Execute(ActionStep toShow)
    {
        if (toShow.Obj == null || !toShow.Obj.TryGetComponent(out CutsceneController cutsceneController))
        {
            Log.Warning(Log.LogType.All, "Provide an object with CutsceneController to show cutscene");
            return;
        }

        cutsceneController.Show(OnEnd);

        void OnEnd()
        {
            toShow.IsDone = true;
        }
    }

    public void Load(ActionStep toLoad)
    {
        if (toLoad.Obj == null || !toLoad.Obj.TryGetComponent(out CutsceneController controller))
        {
            Log.Warning(Log.LogType.All, "Provide an object with CutsceneController to show cutscene");
            return;
        }

        controller.LoadTasks();
        toLoad.IsDone = true;
    }
}
