using System;

namespace DialogueSystem
{
    /// <summary>
    /// A legacy dialogue answer: its text and the node it leads to (-1 ends the dialogue).
    /// </summary>
    [Serializable]
    public class AnswerBase
    {
        public string Text;
        public int NextNode = -1;
    }
}
