namespace DialogueSystem.Old
{
    /// <summary>
    /// A node displayer that puts buttons (answers or a click handler) under its node.
    /// </summary>
    public interface IButtonsDisplayer
    {
        DialogueNodeData Data { get; }

        void ShowButtons(DialogueController controller);
    }
}
