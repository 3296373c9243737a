/*
 * In expedition mode outside story mode, animates the first collectible object of the current
 * location. It returns true when one exists and false when the list is empty.
 */
using UnityEngine;

namespace HintSystem
{
    public class ExpeditionHandler : HintBehaviour
    {
        public override bool Condition()
        {
            return !PlayerInfo.Instance.IsStoryMode && PlayerInfo.CurrentLevelMode == PlayerInfo.LevelMode.expedition;
        }

        public override bool Behaviour()
        {
            CloseNotes();
            var collectibles = LocationController.Current.GetCollectibleObjects();
            if (collectibles.Count > 0)
            {
                _showAnimation?.Invoke(collectibles[0]);
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
