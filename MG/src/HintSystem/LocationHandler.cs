/*
 * Applies when no zone is active in a scene whose name starts with ho_, mg_ or rm_. It merges
 * location and inventory-zone hintables, sorts them by prefix priority, drops the actions each one
 * blocks as it goes, and hints the first hintable one. With none left, CheckOtherLocation opens
 * the dialogue window for another location or logs a warning.
 */
using HintSystem;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace HintSystem
{
    public class LocationHandler : HintBehaviour
    {
        protected ActionPriorityComparator _comp = new ActionPriorityComparator();
        
        public override bool Condition()
        {
            var _sceneName = SceneTransition.Instance.CurrentSceneName;
            return (PlayerInfo.Instance.ActiveZone == null) && (_sceneName.StartsWith("ho_") || _sceneName.StartsWith("mg_") || _sceneName.StartsWith("rm_"));
        }

        public override bool Behaviour()
        {
            CloseNotes();
            var actions = new List<IHintable>(LocationController.Current.GetIHintables());
            actions.AddRange(InvZonesInstancesController.Instance.GetIHintables());
            if (actions.Count > 0)
            {
                actions.Sort(_comp);
                for (int i = 0; i < actions.Count; i++)
                {
                    var blocked = actions[i].GetObjectsBlockedByThis();
                    // Blocked actions are removed from the list itself; the returned index keeps i
                    // on the same action when earlier entries are removed.
                    i = RemoveBlockedEvents(actions, blocked, i);
                    if (actions[i].IsHintable())
                    {
                        bool pulsateToInfinity = false;
                        foreach (var item in actions[i].GetHintTarget(ref pulsateToInfinity))
                        {
                            _showAnimation?.Invoke(item);
                        }
                        // The search stops at the first hintable action and returns the flag its
                        // GetHintTarget call set.
                        return pulsateToInfinity;
                    }
                }
            }
            CheckOtherLocation();
            return false;
        }

        /// <summary>
        /// Prefers an unexplored, unblocked location. Otherwise it gives every other unblocked
        /// location one key: the index of its best event prefix in order, or order.Length when it
        /// has none.
        /// </summary>
        private void CheckOtherLocation()
        {
            //if there is an available unvisited location
            var availableUnvisitedLocation = Map.MapManager.Instance.GetAvailableUnexploredUnblockedLocation();
            if (!string.IsNullOrEmpty(availableUnvisitedLocation))
            {
                _showDialogueWindow?.Invoke(availableUnvisitedLocation);
                return;
            }

            //if there no unvisited locations
            var availableLocations = Map.MapManager.Instance.GetAllUnblockedLocations();
            // The current location is removed, so any window opened below names another location.
            availableLocations.RemoveAll(x => x == LocationController.Current.AreaName);
            List<int> availableLocationsActionKeys = new List<int>();
            string[] order = new string[] { "gho_", "gmg_", "mho_", "mmg_", "intr_", "clk_", "note_", "get_", "use_" };
            foreach (var location in availableLocations)
            {
                //get all available in other location actions
                var eventInLocationButNotThisLocation = HintController.Instance.GetAvalibleEvents(location);
                if (eventInLocationButNotThisLocation.Count < 1)
                {
                    // A key of order.Length (9) marks a location with no usable event, and the
                    // check below never selects it.
                    availableLocationsActionKeys.Add(order.Length);
                    continue;
                }
                int keysBefore = availableLocationsActionKeys.Count;
                for (int i = 0; i < order.Length; i++)
                {
                    //if there is one of a kind in the current location, add index of this kind
                    if (eventInLocationButNotThisLocation.Exists(x => x.StartsWith(order[i])))
                    {
                        // gho_ and gmg_ events count only if one leads to a first visit or to a
                        // place that still has available events; otherwise the search moves to the
                        // next prefix.
                        if (order[i] == "gho_" || order[i] == "gmg_")
                        {
                            var actionsHO = eventInLocationButNotThisLocation.FindAll(x => x.StartsWith(order[i]));
                            // Substring(1) drops the first letter, so "gho_x" becomes "ho_x",
                            // which is then used as a location name.
                            if (actionsHO.Find(x => HintController.Instance.IsFirstVisitToLocation(x.Substring(1))) != null || //HO is new for player
                                actionsHO.Find(x => HintController.Instance.GetAvalibleEvents(x.Substring(1)).Count > 0) != null)//HO is have events daught be seen)
                            {
                                availableLocationsActionKeys.Add(i);
                                break;
                            }
                            else
                                continue;
                        }
                        availableLocationsActionKeys.Add(i);
                        break;
                    }
                }
                // A location with no qualifying event still gets a key to keep keys aligned.
                if (availableLocationsActionKeys.Count == keysBefore)
                    availableLocationsActionKeys.Add(order.Length);
            }
            //if there is no more actions, add a pseudo hint to the list to show player that insted of some event in this location, he should go and finish some event in the other location
            if (availableLocationsActionKeys.Count > 0)
            {
                // Each location adds exactly one key, so indices line up with availableLocations.
                // Min then IndexOf picks the first lowest key; for example, keys [9, 2, 5] select
                // availableLocations[1].
                int index = availableLocationsActionKeys.IndexOf(availableLocationsActionKeys.Min(x => x));
                if (index > -1 && availableLocationsActionKeys[index] < order.Length)
                {
                    _showDialogueWindow?.Invoke(availableLocations[index]);
                    return;
                }
            }
            Debug.LogWarning("There is no active events neither in this location nor out of it");
        }

        /// <summary>
        /// Removes each named blocked action and lowers the caller's index once per removal before
        /// it; for example, iterator 3 with a removal at index 1 returns 2. Names not in the list
        /// are ignored.
        /// </summary>
        private int RemoveBlockedEvents(List<IHintable> actions, List<string> blocked, int iterator)
        {
            foreach (var blockedEventName in blocked)
            {
                var indexOfBlockedEvent = actions.FindIndex(x => x.GetName() == blockedEventName);
                if (indexOfBlockedEvent > -1)
                {
                    if (indexOfBlockedEvent < iterator)
                    {
                        iterator--;
                    }
                    actions.RemoveAt(indexOfBlockedEvent);
                }
            }
            return iterator;
        }
    }
}
