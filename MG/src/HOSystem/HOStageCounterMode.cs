namespace HOSystem
{
    /// <summary>
    /// TASK counts whole tasks, SUBTASK counts single found objects.
    /// </summary>
    public enum HOStageCounterMode
    {
        TASK,
        SUBTASK
    }
}
