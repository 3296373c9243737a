/*
 * Tab page holding a button prefab and three parent transforms for level, scene and event buttons.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Cheater
{
	public class CheaterTabsBlockedScenes : ACheaterTabsPageBase
	{
		[SerializeField] private Transform _levelButtonsRoot;
		[SerializeField] private Transform _sceneButtonsRoot;
		[SerializeField] private Transform _eventButtonsRoot;
		[SerializeField] private GameObject _buttonPrefab;
	}
}
