namespace Raldator.MergeDice.Events
{
    /// <summary>
    /// Sound events raised through GameManager.TriggerEvent; each is mapped to a clip in SFXDatabase.
    /// </summary>
    public enum SFXEventType
    {
    }
}
