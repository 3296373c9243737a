/// <summary>
/// What a LensActivator starts: a magic value change or an interactive.
/// </summary>
public enum LensEventType
{
    magic,
    interactive
}
