/// <summary>
/// What a tutorial target points at; each value has its TutorialHandler (TutorialTarget.cs).
/// </summary>
public enum TutorialTargetType
{
    Dialogue,
    InterfaceButton,
    InterfacePanel,
    Inventory,
    Location
}
