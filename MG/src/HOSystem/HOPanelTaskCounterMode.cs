namespace HOSystem
{
    /// <summary>
    /// OFF hides the task counter; ONESTAGE counts the current stage, ALLSTAGES the whole HO.
    /// </summary>
    public enum HOPanelTaskCounterMode
    {
        OFF,
        ONESTAGE,
        ALLSTAGES
    }
}
