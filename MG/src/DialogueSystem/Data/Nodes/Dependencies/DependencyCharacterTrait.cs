/*
 * Passes when the character's trait value is at least MinValue, inclusive. With MinValue 3, values
 * of 3 and above pass.
 */
using System;
using Galrelio.UIElements;

namespace DialogueSystem.Data.Nodes.Dependencies
{
    [Serializable]
    [GenericObjectName("Character Trait")]
    public class DependencyCharacterTrait : ADependency
    {
        public CHARACTERNAMES CharacterName;
        public CHARACTERTRAITS TraitName;

        public int MinValue;
        
        public override bool CheckDependency()
        {
            int value = CharactersInfoController.Instance.GetValue(CharacterName, TraitName);
            
            return value >= MinValue;
        }
    }
}
