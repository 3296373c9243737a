/*
 * Legacy dependency that passes when a character's trait value reaches NeedTraitValue, inclusive.
 */
using System;

namespace DialogueSystem
{
    [Obsolete]
    public class TraitsDependency : Dependency
    {
        public CHARACTERNAMES CharacterName;
        public CHARACTERTRAITS TraitName;

        public int NeedTraitValue = 0;

        public override bool CheckDependency()
        {
            return CharactersInfoController.Instance.GetValue(CharacterName, TraitName) >= NeedTraitValue;
        }
    }
}
