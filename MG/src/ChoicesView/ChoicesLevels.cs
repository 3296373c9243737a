/*
 * Holds level buttons and matching level UI objects; OnLevelClick shows the UI at the given index,
 * skipping null entries.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine.Serialization;
using UnityEngine;
using UnityEngine.UI;

namespace ChoicesView
{
	public class ChoicesLevels : SerializedMonoBehaviour
	{
		[OdinSerialize]
		private List<Button> _levelButtons = new();

		[OdinSerialize]
		private List<GameObject> _levelUI = new();

		private void GetLevelsStatuses()
		{
			
		}

		/// <summary>
		/// The index must be within _levelUI's range; e.g. index 3 with three entries throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public void OnLevelClick(int index)
		{
			if (_levelUI[index] != null)
				_levelUI[index].SetActive(true);
		}
	}
}
