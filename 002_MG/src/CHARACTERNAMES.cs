/// <summary>
/// Characters whose traits and relationships CharactersInfoController keeps; a value's name is the
/// character's CharacterController.Name. The repository holds no character data, so no names are
/// listed yet.
/// </summary>
public enum CHARACTERNAMES
{
}
