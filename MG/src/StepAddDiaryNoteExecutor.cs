/*
 * Adds a note to a named diary, can also move the step's object into the diary, and marks the step
 * done.
 */
using System;
using UnityEngine;

public class StepAddDiaryNoteExecutor : IStepExecutor
{
    public void Execute(ActionStep toWrite)
    {
        DiaryName diary;
        // If parsing fails, diary holds the enum's default value and the note is still added to
        // that diary.
        Enum.TryParse(toWrite.String1, out diary);
        DiaryManager.Instance.AddNote(diary, toWrite.String2);

        if (toWrite.Bool)
            DiaryManager.Instance.MoveToDiary(toWrite.Obj);

        toWrite.IsDone = true;
    }
    public void Load(ActionStep toExecute)
    {
        Debug.LogWarning("Tried to load unsupported step action! " + GetType());
    }
}
