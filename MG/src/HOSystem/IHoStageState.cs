namespace HOSystem
{
    /// <summary>
    /// Marks a universal HO stage's saved state; each stage serializes its own State class with
    /// Newtonsoft.
    /// </summary>
    public interface IHoStageState
    {
    }
}
