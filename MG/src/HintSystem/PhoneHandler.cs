/*
 * Applies while the phone manager exists and is active. It registers the active interactive's hint
 * objects in pairs, starting one animation per pair, and always returns true.
 */
using ProjectsFeatures.IHH;
using UnityEngine;

namespace HintSystem
{
    public class PhoneHandler : HintBehaviour
    {
        public override bool Condition()
        {
            return StaticInstance<IHHPhoneManager>.Instance != null && StaticInstance<IHHPhoneManager>.Instance.IsActive;
        }

        public override bool Behaviour()
        {
            var orderIndex = StaticInstance<IHHPhoneManager>.Instance.GetViewCanvasOrderIndex();
            var hintOebject = PlayerInfo.Instance.ActiveInteractive.GetHintObject();
            while (hintOebject.Count > 0)
            {
                if (hintOebject.Count == 1)
                {
                    // Every item is given the phone view's canvas order index plus 2; for example,
                    // an index of 10 passes 12.
                    _addNewHint?.Invoke(hintOebject[0], orderIndex + 2);
                    _startAnimation?.Invoke();
                    hintOebject.RemoveAt(0);
                }
                else
                {
                    _addNewHint?.Invoke(hintOebject[0], orderIndex + 2);
                    _addNewHint?.Invoke(hintOebject[1], orderIndex + 2);
                    _startAnimation?.Invoke();
                    hintOebject.RemoveAt(0);
                    hintOebject.RemoveAt(0);
                }
            }
            return true;
        }
    }
}
