/*
 * Shows a tutorial found by name prefix in the interface's tutorial container. If the found object
 * has a TutorialController, a handler on ShowTutorialHandler.OnDone completes the step. A name
 * with no match logs and completes at once.
 */
using UnityEngine;

public class StepShowTutorialExecutor : IStepExecutor
{
    public void Execute(ActionStep toPut)
    {
        if (!string.IsNullOrEmpty(toPut.String1))
        {
            // Matching is by prefix, so a String1 of "Intro" takes the first entry whose name
            // starts with "Intro".
            var tutorial = InterfaceController.Instance.Tutorials.Container.Data.Find(x => x.name.StartsWith(toPut.String1));
            if (tutorial == null)
            {
                Debug.LogWarning("TutorialCanvas does not contain tutorial with name " + toPut.String1);
                toPut.IsDone = true;
                return;
            }

            if (tutorial.TryGetComponent(out TutorialController _))
            {
                ShowTutorialHandler.OnDone += CloseTutorial;

                // Any OnDone call completes the step. Only a name that starts with the found
                // tutorial's name removes the handler; any other name logs a warning and leaves
                // the handler attached.
                void CloseTutorial(string tutorialName)
                {
                    if (tutorialName.StartsWith(tutorial.name))
                    {
                        ShowTutorialHandler.OnDone -= CloseTutorial;
                    }
                    else
                    {
                        Debug.LogWarning($"StepShowTutorialExecutor: tutorial {tutorial.name} trying to close with {tutorialName}");
                    }

                    toPut.IsDone = true;
                }
            }

            // The request passes String1 itself, not the name of the entry that was matched.
            InterfaceController.Instance.ShowTutorialRequest(toPut.String1);
        }
        else
        {
            // An empty name only logs, and the step stays pending.
            Log.Warning(Log.LogType.TechDesign, "Provide a tutorialName to show");
        }
    }

    public void Load(ActionStep toExecute)
    {
        Log.Warning(Log.LogType.Developer, "Tried to load unsupported step action!");
    }
}
