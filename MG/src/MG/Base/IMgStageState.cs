namespace MG.Base {
    /// <summary>
    /// Marks a stage's saved state; each stage serializes its own State class with Newtonsoft.
    /// </summary>
    public interface IMgStageState {
    }
}
