/// <summary>
/// Colour channel for the SetColor extensions.
/// </summary>
public enum RGBA
{
    Red,
    Green,
    Blue,
    Alpha
}
