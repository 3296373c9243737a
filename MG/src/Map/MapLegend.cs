/*
 * Shows or hides all the legend objects set in the inspector together, following the game-mode
 * map-icons option, each time UpdateLegend runs.
 */
using UnityEngine;

namespace Map
{
	public sealed class MapLegend : MonoBehaviour
	{
		[SerializeField] private GameObject[] _objectsToHideOnGameMode;

		public void UpdateLegend()
		{
			var areMapIconsActive = Settings.Instance.BoolGamemodeOptions[BOOLOPTIONS.MAPICONS];
			
			for (var i = 0; i < _objectsToHideOnGameMode.Length; i++)
			{
				_objectsToHideOnGameMode[i].SetActive(areMapIconsActive);
			}
		}
	}
}
