/// <summary>
/// On/off game-mode options. The value is the option's bit in the saved "boolOptions" mask and its
/// index in the custom-mode toggles, so the order must stay.
/// </summary>
public enum BOOLOPTIONS
{
    PLUSITEMS,
    SPARKLES,
    ICONCHANGE,
    TUTORIAL,
    MAPICONS,
    TEXTS,
    HINT,
    SKIP
}
