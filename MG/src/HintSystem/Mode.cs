namespace HintSystem
{
    /// <summary>
    /// Hint mode: Standard when the hint option is on, Hardcore when it is off.
    /// </summary>
    public enum Mode
    {
        Standard,
        Hardcore
    }
}
