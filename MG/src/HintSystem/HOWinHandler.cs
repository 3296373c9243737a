/*
 * While the HO win dialog is active, closes notes and animates that dialog, always returning true.
 */
using UnityEngine;

namespace HintSystem
{
    public class HOWinHandler : HintBehaviour
    {
        public override bool Condition()
        {
            return HOSystem.HOManager.Instance.DialogWin.gameObject.activeSelf;
        }

        public override bool Behaviour()
        {
            CloseNotes();
            _showAnimation?.Invoke(HOSystem.HOManager.Instance.DialogWin.gameObject);
            return true;
        }
    }
}
