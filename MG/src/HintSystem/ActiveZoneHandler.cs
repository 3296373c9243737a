/*
 * Applies while the player has an active zone. It sorts that zone's hintables by prefix priority
 * and hints the first one that reports itself hintable. When none is hintable, it points at the
 * zone's close button.
 */
using System.Collections.Generic;
using UnityEngine;

namespace HintSystem
{
    public class ActiveZoneHandler : HintBehaviour
    {
        protected ActionPriorityComparator _comp = new ActionPriorityComparator();
        
        public override bool Condition()
        {
            return PlayerInfo.Instance.ActiveZone != null;
        }

        public override bool Behaviour()
        {
            CloseNotes();
            // The list is copied so that sorting does not reorder the zone's own Hintables
            // collection.
            var temp = new List<IHintable>(PlayerInfo.Instance.ActiveZone.Hintables);
            temp.Sort(_comp);
            foreach (var hintable in temp)
            {
                if (hintable.IsHintable())
                {
                    bool pulsateToInfinity = false;
                    foreach (var item in hintable.GetHintTarget(ref pulsateToInfinity))
                    {
                        _showAnimation?.Invoke(item);
                    }
                    // Only the first hintable action is shown, and the flag set by its
                    // GetHintTarget call is returned.
                    return pulsateToInfinity;
                }
            }
            _showAnimation?.Invoke(PlayerInfo.Instance.ActiveZone.BtnClose);
            return false;
        }
    }
}
