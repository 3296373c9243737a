/// <summary>
/// Marks the scene objects that the debug tools (Cheater) may inspect.
/// </summary>
public interface IDebuggable
{
}
