namespace DialogueSystem.Old
{
    /// <summary>
    /// An event a legacy node shows once its character's first animation ends.
    /// </summary>
    public interface IDialogueEventData
    {
        void Display(DialogueController controller, bool activateTutorial);
    }
}
