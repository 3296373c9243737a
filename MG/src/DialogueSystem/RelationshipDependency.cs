/*
 * Legacy dependency that passes when a character's relationship value reaches
 * NeedRelationshipValue, inclusive.
 */
using System;

namespace DialogueSystem
{
    [Obsolete]
    public class RelationshipDependency : Dependency
    {
        public CHARACTERNAMES CharacterName;
        public CHARACTERRELATIONSHIPS RelationshipName;

        public int NeedRelationshipValue = 0;

        public override bool CheckDependency()
        {
            return CharactersInfoController.Instance.GetValue(CharacterName, RelationshipName) >= NeedRelationshipValue;
        }
    }
}
