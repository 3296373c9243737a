namespace MG.PaulTrips
{
    /// <summary>
    /// Saved as int; a new state array starts all OFF (0), and 1 marks a used dot or shown text.
    /// </summary>
    public enum StatesEnum
    {
        OFF,
        ON
    }
}
