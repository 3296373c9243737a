/// <summary>
/// Numeric game-mode options (seconds), saved as "intOptions" + value; the order must stay.
/// </summary>
public enum INTOPTIONS
{
    HINTTIME,
    SKIPTIME
}
