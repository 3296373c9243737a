/*
 * While a dialogue is active, animates the dialogue manager's hint target and always returns true,
 * without closing notes.
 */
namespace HintSystem
{
    public class DialogueHandler : HintBehaviour
    {
        public override bool Condition()
        {
            return DialogueSystem.DialogueManagerWrapper.Instance.IsDialogueActive;
        }

        public override bool Behaviour()
        {
            _showAnimation?.Invoke(DialogueSystem.DialogueManagerWrapper.Instance.GetHintTarget());
            return true;
        }
    }
}
