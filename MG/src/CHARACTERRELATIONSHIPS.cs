/// <summary>
/// Character relationships, keys of CharacterController.RelationshipsValues; their labels come
/// from the CharactersInfoCreator.Relationships map.
/// </summary>
public enum CHARACTERRELATIONSHIPS
{
    Friendship,
    Trust
}
