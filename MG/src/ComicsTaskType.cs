/// <summary>
/// What a comic frame animates: its position or its alpha.
/// </summary>
public enum ComicsTaskType
{
    position,
    alpha
}
