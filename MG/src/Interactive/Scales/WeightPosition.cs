namespace Interactive.Scales
{
    /// <summary>
    /// Where a weight lies; the numbering matches InteractiveScales.State.WeightsState (0, 1, 2).
    /// </summary>
    public enum WeightPosition
    {
        None = 0,
        LeftScale = 1,
        RightScale = 2
    }
}
