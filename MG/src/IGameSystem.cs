namespace GameSystems
{
    /// <summary>
    /// A persistent game service: set up once, then loaded and unloaded with the player's data.
    /// </summary>
    public interface IGameSystem
    {
        void Initialize();

        void Load();

        void Unload();
    }
}
