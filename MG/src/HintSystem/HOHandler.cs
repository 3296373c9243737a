/*
 * While HOManager has a current HO, takes its hint objects and registers them in pairs, starting
 * one animation per pair. It then returns the flag filled by GetHintInfo, or false when there are
 * no hint objects.
 */
using UnityEngine;

namespace HintSystem
{
    public class HOHandler : HintBehaviour
    {
        public override bool Condition()
        {
            return HOSystem.HOManager.CurrentHO != null;
        }

        public override bool Behaviour()
        {
            CloseNotes();
            var pulsateToInfinity = false;
            var hintObject = HOSystem.HOManager.GetHintInfo(ref pulsateToInfinity);
            if (hintObject == null)
            {
                return false;
            }
            // The loop empties the returned list two items at a time. For example, three items
            // give one pair with _overInterface, then one single item with -1.
            while (hintObject.Count > 0)
            {
                if (hintObject.Count == 1)
                {
                    _addNewHint?.Invoke(hintObject[0], -1);
                    _startAnimation?.Invoke();
                    hintObject.RemoveAt(0);
                }
                else
                {
                    _addNewHint?.Invoke(hintObject[0], _overInterface);
                    _addNewHint?.Invoke(hintObject[1], _overInterface);
                    _startAnimation?.Invoke();
                    hintObject.RemoveAt(0);
                    hintObject.RemoveAt(0);
                }
            }
            return pulsateToInfinity;
        }
    }
}
