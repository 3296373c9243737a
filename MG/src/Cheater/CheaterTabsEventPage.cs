/*
 * Tab page for event buttons. It holds the inspector setup and the ColorTable that event button
 * setters color from. It also keeps a SceneInfo record of an event, its scene and the scene to
 * return to.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;

namespace Cheater
{
	public class CheaterTabsEventPage : ACheaterTabsPageBase
	{
		public struct SceneInfo
		{
			public string BackScene;
			public string EventName;
			public string SceneName;
			/// <summary>
			/// Takes info as [event, scene]. BackScene is read from the current scene when this
			/// runs, so calling it after a transition would record the new scene.
			/// </summary>
			public void UpdateParams(string[] info)
			{
				EventName = info[0];
				SceneName = info[1];
				BackScene = SceneTransition.Instance.CurrentSceneName;
			}
		}
		[System.Serializable]
		public struct ColorTable
		{
			public Color DoneColor;
			public Color GetColor;
			public Color UseColor;
			public Color ClkColor;
			public Color EnableColor;
		}
		
		[SerializeField] private Toggle _singleOption;
		[SerializeField] private GridLayoutGroup _scrollViewContent;
		[SerializeField] private Transform _eventButtonsRoot;
		[SerializeField] private GameObject _buttonPrefab;
		[SerializeField] private EventMap _events;
		[SerializeField] private ColorTable _table;

		private SceneInfo _info;

		private string _startSceneName;
		private bool _waiting = false;
		private bool _mustReturn = false;
		/// <summary>
		/// Static, so one value is shared by every page and readable without an instance.
		/// </summary>
		public static bool Pause = false; 

		private List<CheaterEventButtonSetter> _eventSetters = new();
	}
}
