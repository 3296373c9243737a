using Sirenix.OdinInspector;
using Sirenix.Serialization;

namespace DialogueSystem.Data.Nodes.Common
{
    [System.Serializable]
    public sealed class AttachToBoneData
    {
        [TableColumnWidth(125)]
        [ValueDropdown("CharactersIDs", DropdownWidth = 125)]
        public string CharacterId;
        
        [ValueDropdown("CharactersBonesIds", DropdownWidth = 250)]
        public int BoneIndex = -1;

        #region editor
#if UNITY_EDITOR
        private string[] CharactersIDs;
        private string[] CharactersBonesIds;
#endif
        #endregion
    }
}
