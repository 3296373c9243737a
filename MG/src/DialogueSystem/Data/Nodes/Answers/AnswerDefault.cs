/*
 * Answer with no behaviour beyond AAnswer, labelled "Default" through GenericObjectName.
 */
using Galrelio.UIElements;

namespace DialogueSystem.Data.Nodes.Answers
{
    [System.Serializable]
    [GenericObjectName("Default")]
    public class AnswerDefault : AAnswer
    {
        
    }
}
