namespace Raldator.MergeDice.Events
{
    /// <summary>
    /// Game events raised through GameManager.TriggerEvent; SelectionEnd carries the finished Selection.
    /// </summary>
    public enum GameEventType
    {
        SelectionEnd
    }
}
