/*
 * While the active note still has actions, animates the note's hint object and returns the flag
 * GetHint fills; notes are not closed here.
 */
namespace HintSystem
{
    public class NoteHandler : HintBehaviour
    {
        public override bool Condition()
        {
            return PlayerInfo.Instance.ActiveNote != null && PlayerInfo.Instance.ActiveNote.HasActions();
        }

        public override bool Behaviour()
        {
            bool pulsateToInfinity = false;
            _showAnimation?.Invoke(PlayerInfo.Instance.ActiveNote.GetHint(ref pulsateToInfinity));
            return pulsateToInfinity;
        }
    }
}
