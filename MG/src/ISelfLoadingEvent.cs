/// <summary>
/// An event object that restores its own saved state when its area loads (AreaController calls
/// Load on every one it finds).
/// </summary>
public interface ISelfLoadingEvent
{
    void Load();
}
