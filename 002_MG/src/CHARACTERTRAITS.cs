/// <summary>
/// Character traits, keys of CharacterController.TraitsValues; their labels come from the
/// CharactersInfoCreator.Traits map. The repository holds no trait data, so no names are listed yet.
/// </summary>
public enum CHARACTERTRAITS
{
}
