/*
 * Groups one map level's locations and drives them. Initialize passes each location's gate click
 * on through OnLocationClick, Load restores each location's saved symbols, and the Update methods
 * work out symbols from hint events, inventory and collectibles. Initialize must run before Load,
 * because each location caches a gate handler in its own Initialize and later status changes use
 * it. The back image stands for the whole level being shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HintSystem;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

namespace Map
{
    [Serializable]
    public sealed class MapLevel : MonoBehaviour
    {
        public Sprite CustomLegendPlayerSprite;
        
        public Sprite CustomCollectiblesButtonSprite;

        [SerializeField]
        private Image _back;
        
        [SerializeField]
        private MapLocation[] _locations;

        public event Action<MapLocation> OnLocationClick;

        public MapLocation[] Locations
        {
            get => _locations;
        }

        public Image Back
        {
            get => _back;
        }

        /// <summary>
        /// Each call subscribes again, so a second call would raise OnLocationClick twice per
        /// click.
        /// </summary>
        public void Initialize()
        {
            foreach (var location in _locations)
            {
                location.Initialize();
                if (CustomLegendPlayerSprite != null)
                {
                    location.SetPlayerImage(CustomLegendPlayerSprite);
                }
                location.OnClick += OnLocationClickCallback;
            }
        }

        public void Load(int levelIndex)
        {
            // The array position becomes the location index behind the saved bits, so reordering
            // _locations changes which bits each location reads.
            for (var i = 0; i < _locations.Length; i++)
            {
                _locations[i].Load(levelIndex, i);
            }
        }

        private void OnLocationClickCallback(MapLocation location)
        {
            OnLocationClick?.Invoke(location);
        }

        public void ShowLevel()
        {
            Back.gameObject.SetActive(true);
            foreach (var location in _locations)
            {
                location.UpdateIconsVisibility();
            }
        }

        public void HideLevel()
        {
            Back.gameObject.SetActive(false);
        }

        public void SetCurrentLocation(string locationName)
        {
            foreach (var location in _locations)
            {
                // Only a location whose SceneID equals the name shows the player marker; if none
                // matches, the marker is hidden everywhere.
                location.SetPlayerImageActive(location.SceneID == locationName);
            }
        }
        
        public bool ContainsLocation(string locationName)
        {
            return _locations.Any(location => location.SceneID == locationName);
        }
        
		public void UpdateLocationsCompletionStatus()
		{
			foreach (var location in _locations)
			{
				// Unexplored locations keep their state and get no completion symbol.
				if (location.IsStatusActive(MapManager.LocationStatus.Unexplored))
				{
					continue;
				}

				// The current area is judged from the active hint events of the loaded scene;
				// other locations are judged from hint data looked up by name.
				if (location.SceneID == LocationController.Current.AreaName)
				{
					var activeEvents = HintController.Instance.GetActiveEventsOnCurrentLocation();

					if (activeEvents != null && activeEvents.Any())
					{
						location.SetSymbolActive(MapManager.LocationStatus.Uncompleted, true);
						location.SetSymbolActive(MapManager.LocationStatus.Completed, false);
					}
					else
					{
						// With no active events but an undone use event whose item is missing, all
						// statuses are cleared in memory and no symbol shows.
						if (HasActiveUnavailableUses(location.SceneID))
						{
							location.DeactivateAllStatuses();
							continue;
						}
						
						location.SetSymbolActive(MapManager.LocationStatus.Uncompleted, false);
						location.SetSymbolActive(MapManager.LocationStatus.Completed, true);
					}
				}
				else
				{
					// Blocked locations are not cleared. There is no continue here, so the
					// Uncompleted/Completed pair below is still set after clearing.
					if (!location.IsStatusActive(MapManager.LocationStatus.Blocked) && HasActiveUnavailableUses(location.SceneID))
					{
						location.DeactivateAllStatuses();
					}
					
					var avalibleEvents = HintController.Instance.GetAvalibleEvents(location.SceneID);
					var hasAvailableEvents = HasAvailableEvents(location.SceneID, avalibleEvents);
					location.SetSymbolActive(MapManager.LocationStatus.Uncompleted, hasAvailableEvents);
					location.SetSymbolActive(MapManager.LocationStatus.Completed, !hasAvailableEvents);
				}
			}
		}
		
		/// <summary>
		/// A use event counts when it starts with "use_", is not done and its item is not complete
		/// in the inventory. The item is named by the segment after the first underscore, so
		/// "use_key_2" looks up "inv_key". For the current area, events are the names of active
		/// scene objects whose Image is a raycast target.
		/// </summary>
		private bool HasActiveUnavailableUses(string locationName)
		{
			List<string> activeEvents;
			
			if (locationName == LocationController.Current.AreaName)
			{
				activeEvents = LocationController.Current.AreaEvents
					.Where(eventObj => eventObj.TryGetComponent(out Image image) && image.raycastTarget && eventObj.activeSelf)
					.Select(eventObj => eventObj.name)
					.ToList();
			}
			else
			{
				activeEvents = HintController.Instance.GetActiveEvents(locationName);
			}

			return activeEvents.Exists(evt => evt.StartsWith("use_") && !PlayerInfo.Instance.IsEventDone(locationName, evt) && !Inventory.Instance.FindCompleteObjectInInventory($"inv_{evt.Split("_")[1]}"));
		}
		
		/// <summary>
		/// Removes entries from the list it receives. Events starting with "nte" are ignored. Any
		/// undone non-use event means true; otherwise it is true only if an undone use event has
		/// its item. Example: ["nte_a", "talk", "use_key"] with talk done and inv_key complete
		/// gives true.
		/// </summary>
		private bool HasAvailableEvents(string location, List<string> activeEvents)
		{
			activeEvents.RemoveAll(evt => evt.StartsWith("nte"));
			
			foreach (var evt in activeEvents)
			{
				if (!evt.StartsWith("use_") && !PlayerInfo.Instance.IsEventDone(location, evt))
				{
					return true;
				}
			}

			activeEvents.RemoveAll(evt => !evt.StartsWith("use_"));
			
			activeEvents.RemoveAll(evt => PlayerInfo.Instance.IsEventDone(location, evt));
			
			activeEvents.RemoveAll(evt => !Inventory.Instance.FindCompleteObjectInInventory($"inv_{evt.Split("_")[1]}"));

			return activeEvents.Any();
		}

		public void UpdateLocationsCollectiblesStatus()
		{
			foreach (var location in _locations)
			{
				if (location.IsStatusActive(MapManager.LocationStatus.Unexplored))
				{
					continue;
				}

				// The current area asks the loaded location object; other locations use the static
				// lookup by scene name.
				var hasSecrets = location.SceneID == LocationController.Current.AreaName
					? LocationController.Current.HasCollectibles()
					: LocationController.HasActiveCollectibles(location.SceneID);
				
				location.SetSymbolActive(MapManager.LocationStatus.Collectibles, hasSecrets);
			}
		}

		public void HideGameModeStatuses()
		{
			foreach (var location in _locations)
			{
				location.HideGameModeStatuses();
			}
		}
    }
}
