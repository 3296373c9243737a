/*
 * Represents one location on a level map: its status symbols, the player marker, and a gate that
 * reports clicks and shows a hover popup. Symbol states are stored as one integer under
 * "map_{level}_{scene}". Each active status sets the bit Bits.GetBit gives for location index plus
 * status index. A separate bool key holds IsOpenedByScenario. Initialize must come before Load or
 * any status change, because UpdateHoverable uses the gate handler Initialize caches. Hovering
 * shows the localized scene name only while that handler is enabled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Linq;
using HintSystem;
using TMPro;
using UnityEngine.EventSystems;

namespace Map
{
	public sealed class MapLocation : MonoBehaviour
	{
		private const string IS_OPENED_SUFFIX = "_isOpened";

		public event Action<MapLocation> OnClick;
		
		[SerializeField] private string _sceneID;
		[SerializeField] private Image _playerImage;
		[SerializeField] private Button _locationClickButton;
		/// <summary>
		/// SetSymbolActive indexes this array by enum value, while IsStatusActive searches by
		/// StatusType, so each element's type must match its position.
		/// </summary>
		[SerializeField] private MapLocationStatus[] _statuses = new MapLocationStatus[5];

		[SerializeField] private PointerEventsHandler _gateToScene;
		[SerializeField] private Image _innerLocationimage;
		
		private int _levelIndex, _locationIndex;
		internal bool IsOpenedByScenario;
		private PointerEnterHandler _gatePointerEnterHandler;
		
		public string SceneID
		{
			get => _sceneID;
		}

		public void Initialize()
		{
			if (_locationClickButton != null)
			{
				_locationClickButton.onClick.AddListener(StaticInstance<MapManager>.Instance.CloseMap);
			}

			_gatePointerEnterHandler = _gateToScene.GetComponent<PointerEnterHandler>();
			_gateToScene.OnMouseClick += OnGateMouseClick;
			_gateToScene.OnMouseEnter += OnGateMouseEnter;
			_gateToScene.OnMouseExit += OnGateMouseExit;
		}

		public void Load(int levelIndex, int locationIndex)
		{
			_levelIndex = levelIndex;
			_locationIndex = locationIndex;
			var levelIndexString = $"map_{_levelIndex.ToString()}_{_sceneID}";

			if (SaverAdapter.HasKey(levelIndexString))
			{
				// Restores statuses in memory only; nothing is written back here.
				DeactivateAllStatuses();
				for (var i = 0; i < _statuses.Length; i++)
				{
					_statuses[i].IsActive =
						BitOperations.Contains(SaverAdapter.GetInt(levelIndexString), Bits.GetBit(_locationIndex + i));
				}

				var isOpenedString = $"map_{_levelIndex.ToString()}_{_sceneID}{IS_OPENED_SUFFIX}";
				if (SaverAdapter.HasKey(isOpenedString))
				{
					IsOpenedByScenario = SaverAdapter.GetBool(isOpenedString);
				}

				UpdateHoverable();
			}
			else
			{
				// With no saved key, every symbol starts off and Unexplored on, and each
				// SetSymbolActive call writes and saves the key.
				foreach (var status in _statuses)
				{
					SetSymbolActive(status.StatusType, false);
				}

				SetSymbolActive(MapManager.LocationStatus.Unexplored, true);
			}
		}

		private void OnDisable()
		{
			// Hides any hover popup still open when this object is disabled.
			if (InterfaceController.Instance != null)
			{
				InterfaceController.Instance.HidePopup();
			}
		}

		private void OnGateMouseClick(PointerEventsHandler handler)
		{
			OnClick?.Invoke(this);
		}

		private void OnGateMouseEnter(PointerEventsHandler handler)
		{
			if (_gatePointerEnterHandler.enabled)
			{
				var name = LocalizationController.GetLocalizedString("Locations", _sceneID);
				InterfaceController.Instance.ShowPopup(name);
			}
			
		}
		
		private void OnGateMouseExit(PointerEventsHandler handler)
		{
			InterfaceController.Instance.HidePopup();
		}

		public void UpdateIconsVisibility()
		{
			// A blocked location shows only its Blocked icon, whatever its other statuses.
			if (IsStatusActive(MapManager.LocationStatus.Blocked))
			{
				foreach (var status in _statuses)
				{
					if (status.StatusType != MapManager.LocationStatus.Blocked)
					{
						status.SetIconVisible(false);
					}
				}

				return;
			}
			
			// With map icons off, the Uncompleted, None and Collectibles icons hide; other icons
			// keep their current visibility.
			if (Settings.Instance.BoolGamemodeOptions[BOOLOPTIONS.MAPICONS] == false)
			{
				HideGameModeStatuses();
				return;
			}

			foreach (var status in _statuses)
			{
				status.SetIconVisible(status.IsActive);
			}
		}

		public void SetPlayerImageActive(bool isActive)
		{
			if (isActive)
			{
				// Restores full opacity on the player's location, undoing dimming from
				// SetAlphaOnUnexploredLocation.
				ResetAlpha();
			}

			_playerImage.gameObject.SetActive(isActive);
		}

		public void SetPlayerImage(Sprite playerImage)
		{
			_playerImage.sprite = playerImage;
		}

		public void SetAlphaOnUnexploredLocation(float targetAlpha)
		{
			if (IsStatusActive(MapManager.LocationStatus.Unexplored) && _innerLocationimage != null)
			{
				var color = _innerLocationimage.color;
				color.a = targetAlpha;
				_innerLocationimage.color = color;
			}
		}

		private void ResetAlpha()
		{
			if (_innerLocationimage)
			{
				var color = _innerLocationimage.color;
				color.a = 1f;
				_innerLocationimage.color = color;
			}
		}

		public void SaveIsOpenedByScenarioStatus()
		{
			SaverAdapter.SetBool($"map_{_levelIndex.ToString()}_{_sceneID}{IS_OPENED_SUFFIX}", IsOpenedByScenario);
			SaverAdapter.Save();
		}

		public void SetSymbolActive(MapManager.LocationStatus symbolStatus, bool isActive)
		{
			// Reads, changes and writes the saved integer so that only this status's bit changes,
			// and saves at once. Example: location index 2 with status value 3 touches the bit for
			// 5.
			_statuses[(int) symbolStatus].IsActive = isActive;

			var levelIndexString = $"map_{_levelIndex.ToString()}_{_sceneID}";
			var currentLocationInfo = SaverAdapter.GetInt(levelIndexString);
			if (isActive)
			{
				currentLocationInfo = BitOperations.Add(currentLocationInfo, Bits.GetBit(_locationIndex + (int) symbolStatus));
			}
			else
			{
				currentLocationInfo = BitOperations.Remove(currentLocationInfo, Bits.GetBit(_locationIndex + (int) symbolStatus));
			}

			SaverAdapter.SetInt(levelIndexString, currentLocationInfo);
			SaverAdapter.Save();

			UpdateHoverable();
		}

		public bool IsStatusActive(MapManager.LocationStatus locationStatus)
		{
			// Returns false when no element has this status type.
			var status = Array.Find(_statuses, status => status.StatusType == locationStatus);

			return status is { IsActive: true };
		}

		public void DeactivateAllStatuses()
		{
			foreach (var status in _statuses)
			{
				status.IsActive = false;
			}
			
			UpdateHoverable();
		}
		
		public void HideGameModeStatuses()
		{
			foreach (var status in _statuses)
			{
				if (status.StatusType is MapManager.LocationStatus.Uncompleted or MapManager.LocationStatus.None or MapManager.LocationStatus.Collectibles)
				{
					status.SetIconVisible(false);
				}
			}
		}

		private void UpdateHoverable()
		{
			// Only scenes whose ID starts with "rm" and that are neither blocked nor unexplored
			// show the hover name.
			_gatePointerEnterHandler.enabled = _sceneID.StartsWith("rm") && !IsStatusActive(MapManager.LocationStatus.Blocked) && !IsStatusActive(MapManager.LocationStatus.Unexplored);
		}

		[Serializable]
		public class MapLocationStatus
		{
			[SerializeField] private GameObject _statusImage;
			[SerializeField] private MapManager.LocationStatus _statusName;
			private bool _isActive;
	
			public bool IsActive
			{
				get => _isActive;
				// Setting the flag also shows or hides the icon, if one is assigned.
				set
				{
					_isActive = value;
					if (_statusImage != null)
					{
						_statusImage.SetActive(value);
					}
				}
			}
			
			public MapManager.LocationStatus StatusType => _statusName;

			/// <summary>
			/// Changes only the icon, not IsActive, so the next IsActive assignment overrides it.
			/// </summary>
			public void SetIconVisible(bool isVisible)
			{
				_statusImage.SetActive(isVisible);
			}
		}
	}
}
