/*
 * Passes when the character's relationship value from CharactersInfoController is at least
 * MinValue. The bound is inclusive, so a value equal to MinValue passes.
 */
using System;
using Galrelio.UIElements;

namespace DialogueSystem.Data.Nodes.Dependencies
{
    [Serializable]
    [GenericObjectName("Character Relationship")]
    public class DependencyCharacterRelationship : ADependency
    {
        public CHARACTERNAMES CharacterName;
        public CHARACTERRELATIONSHIPS RelationshipName;
        public int MinValue;
        
        public override bool CheckDependency()
        {
            int value = CharactersInfoController.Instance.GetValue(CharacterName, RelationshipName);
            
            return value >= MinValue;
        }
    }
}
