/// <summary>
/// Additive switches only the listed buttons; Override shows the listed buttons and hides the rest.
/// </summary>
public enum SetButtonMode
{
    Additive,
    Override
}
