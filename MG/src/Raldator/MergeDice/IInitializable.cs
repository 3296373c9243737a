namespace Raldator.MergeDice
{
    /// <summary>
    /// Components under the GameManager that it initializes once, in GameManager.Initialize.
    /// </summary>
    public interface IInitializable
    {
        void Initialize();
    }
}
