/// <summary>
/// Character relationships, keys of CharacterController.RelationshipsValues; their labels come
/// from the CharactersInfoCreator.Relationships map. The repository holds no relationship data, so
/// no names are listed yet.
/// </summary>
public enum CHARACTERRELATIONSHIPS
{
}
