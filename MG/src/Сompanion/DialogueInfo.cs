/*
 * Pairs a dialogue name with the save key that marks it as played.
 */
namespace Сompanion
{
    public struct DialogueInfo
    {
        public string Name;
        public string SaveKey;

        public DialogueInfo(string name, string saveKey)
        {
            Name = name;
            SaveKey = saveKey;
        }
    }
}
