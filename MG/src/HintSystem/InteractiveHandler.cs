/*
 * Applies when the player's active interactive belongs to the active zone and is not yet won. It
 * registers the interactive's hint objects in pairs, starting one animation per pair, and returns
 * true.
 */
using UnityEngine;

namespace HintSystem
{
    public class InteractiveHandler : HintBehaviour
    {
        public override bool Condition()
        {
            if(PlayerInfo.Instance.ActiveInteractive == null)
            {
                return false;
            }
            else if(PlayerInfo.Instance.ActiveInteractive.HintableRoot != PlayerInfo.Instance.ActiveZone)
            {
                // The interactive must share its HintableRoot with the active zone; when both are
                // null the check still passes.
                return false;
            }
            else
            {
                return !PlayerInfo.Instance.ActiveInteractive.IsInteractiveWon();
            }
        }

        public override bool Behaviour()
        {
            CloseNotes();
            var hintOebject = PlayerInfo.Instance.ActiveInteractive.GetHintObject();
            // Every item here is added with -1, paired or alone. For example, five items give two
            // pairs and one single, with three animation starts.
            while (hintOebject.Count > 0)
            {
                if (hintOebject.Count == 1)
                {
                    _addNewHint?.Invoke(hintOebject[0], -1);
                    _startAnimation?.Invoke();
                    hintOebject.RemoveAt(0);
                }
                else
                {
                    _addNewHint?.Invoke(hintOebject[0], -1);
                    _addNewHint?.Invoke(hintOebject[1], -1);
                    _startAnimation.Invoke();
                    hintOebject.RemoveAt(0);
                    hintOebject.RemoveAt(0);
                }
            }
            return true;
        }
    }
}
