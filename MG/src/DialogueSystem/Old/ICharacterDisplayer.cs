using System;

namespace DialogueSystem.Old
{
    /// <summary>
    /// A node displayer that shows its node's character, text and voice.
    /// </summary>
    public interface ICharacterDisplayer
    {
        void ShowCharacter(DialogueNodeData data, DialogueController controller,
                           bool loopFirstAnimation = true, Action OnFirstAnimationEnd = null);
    }
}
