/// <summary>
/// Characters whose traits and relationships CharactersInfoController keeps; a value's name is the
/// character's CharacterController.Name.
/// </summary>
public enum CHARACTERNAMES
{
    Player,
    Companion
}
