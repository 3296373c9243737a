/// <summary>
/// Serialised save data: the current scene index and per-object variant indexes, with -1 meaning
/// blank.
/// </summary>
public class MgDarktraditionStateController
{
    private int _currentScene = 0;
    public int CurrentScene
    {
        get => _currentScene;
        set => _currentScene = value;
    }

    private int[] _state = default;
    public int[] State
    {
        get => _state;
        set => _state = value;
    }
}
