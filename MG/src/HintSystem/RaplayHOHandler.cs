/*
 * In replay-HO mode outside story mode, applies the same pairing as HOHandler to the current HO's
 * hint objects and returns the flag from GetHintInfo.
 */
using UnityEngine;

namespace HintSystem
{
    public class RaplayHOHandler : HintBehaviour
    {
        public override bool Condition()
        {
            return !PlayerInfo.Instance.IsStoryMode && PlayerInfo.CurrentLevelMode == PlayerInfo.LevelMode.replayHO;
        }

        public override bool Behaviour()
        {
            CloseNotes();
            // With no current HO, nothing is shown and false is returned.
            if (HOSystem.HOManager.CurrentHO != null)
            {
                var pulsateToInfinity = false;
                var hintObject = HOSystem.HOManager.GetHintInfo(ref pulsateToInfinity);
                if (hintObject == null)
                {
                    return false;
                }
                // Pairs use _overInterface and a trailing single uses -1. For example, four items
                // give two pairs and two animation starts.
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
            return false;
        }
    }
}
