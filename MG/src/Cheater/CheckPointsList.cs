/*
 * Describes checkpoints in a ScriptableObject asset made from the asset menu. Odin serialization
 * stores the list of plain classes and structs. Each checkpoint names a location and a standard or
 * bonus level mode. It holds inventory data either as one list or as per-inventory named lists,
 * and the completed events grouped by location.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;

namespace Cheater
{
	[System.Serializable]
	public class CheckPoint
	{
		public enum Level
		{
			Standart,
			Bonus
		}
		
		public struct MultipleInventoryData
		{
			public string InventoryName;
			public List<InventoryObjectData> InventoryObjects;

			/// <summary>
			/// Builds dropdown entries, one per InventoriesNames enum value, each using the value's
			/// name as its string.
			/// </summary>
			private IList<ValueDropdownItem<string>> GetInventoriesNames()
			{
				var inventoriesNames = System.Enum.GetValues(typeof(InventoriesNames));

				ValueDropdownList<string> inventories = new ValueDropdownList<string>();
				foreach (var item in inventoriesNames)
					inventories.Add(item.ToString());
				return inventories;
			}
		}
		
		public struct CompletedEvent
		{
			public string LocationName;
			public string[] EventNames;
		}

		public enum InventoryTypeEnum
		{
			Single,
			Multiple
		}

		public string Location;
		public Level LevelMode;
		public InventoryTypeEnum InventoryType;
		public List<InventoryObjectData> InventoryObjects = new();

		public List<MultipleInventoryData> MultipleInventoryObjects = new();
		public List<CompletedEvent> completedEvents = new();
	}

	[CreateAssetMenu(fileName = "CheckPointsList", menuName = "ScriptableObjects/CheckPointsList", order = 1)]
	public class CheckPointsList : SerializedScriptableObject
	{
		[OdinSerialize] private List<CheckPoint> _checkPoints = new List<CheckPoint>();
		/// <summary>
		/// Returns the list itself, not a copy, so callers that edit it change this asset's list.
		/// </summary>
		public List<CheckPoint> GetCheckPoints()
		{
			return _checkPoints;
		}
	}
}
