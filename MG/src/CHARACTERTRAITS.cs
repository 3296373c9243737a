/// <summary>
/// Character traits, keys of CharacterController.TraitsValues; their labels come from the
/// CharactersInfoCreator.Traits map.
/// </summary>
public enum CHARACTERTRAITS
{
    Courage,
    Kindness
}
