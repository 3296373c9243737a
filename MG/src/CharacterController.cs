using System;

/// <summary>
/// One character's trait and relationship values, kept and saved by CharactersInfoController.
/// (Global namespace: not the engine's physics CharacterController.)
/// </summary>
[Serializable]
public class CharacterController
{
    public string Name;
    public CharacterTraitsDictionary TraitsValues = new CharacterTraitsDictionary();
    public CharacterRelationshipsDictionary RelationshipsValues = new CharacterRelationshipsDictionary();

    /// <summary>
    /// Adds number to the trait or relationship named info that this character has; any other
    /// name changes nothing.
    /// </summary>
    public void FindAndChangeInfo(string info, int number)
    {
        if (Enum.TryParse(info, out CHARACTERTRAITS trait) && TraitsValues.ContainsKey(trait))
        {
            TraitsValues[trait] += number;
        }
        else if (Enum.TryParse(info, out CHARACTERRELATIONSHIPS relationship) && RelationshipsValues.ContainsKey(relationship))
        {
            RelationshipsValues[relationship] += number;
        }
    }
}
