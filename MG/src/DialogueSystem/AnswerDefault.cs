using System;

namespace DialogueSystem
{
    /// <summary>
    /// Adds no members to AnswerBase.
    /// </summary>
    [Serializable, Obsolete]
    public class AnswerDefault : AnswerBase
    {
    }
}
