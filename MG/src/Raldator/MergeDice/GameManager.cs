using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Raldator.MergeDice
{
	/// <summary>
	/// Runs one game session and holds an event bus keyed by type. The first manager to call
	/// Initialize becomes the shared Instance.
	/// </summary>
	public class GameManager : MonoBehaviour
	{
		private static GameManager _instance;

		public static GameManager Instance
		{
			get
			{
				return _instance;
			}
		}

		[SerializeField]
		private GameTileFactory _tileFactory;

		[SerializeField]
		private GameTileManager _gameTileManager;

		public GameTileManager GameTileManager
		{
			get
			{
				return _gameTileManager;
			}
		}

		[SerializeField]
		private GameMode _gameMode;

		[SerializeField]
		private SFXPlayer _sfxPlayer;

		public bool IsPlaying
		{
			get
			{
				return _gameMode.IsPlaying;
			}
		}

		/// <summary>
		/// Dictionary holding all registered game events. 
		/// </summary>
		private Dictionary<Type, UnityEvent<object, object>> _gameEvents = new Dictionary<Type, UnityEvent<object, object>>();
		
		public void Initialize()
		{
			// A second manager leaves the existing Instance in place and does not initialize its
			// own children.
			if(_instance != null)
			{
				return;
			}

			_instance = this;

			//Initialize all components implementing the IInitializable interface
			foreach (var initializable in GetComponentsInChildren<IInitializable>())
			{
				initializable.Initialize();
			}
		}

		private void OnDestroy()
		{
			// Clearing the reference lets a later manager claim Instance.
			if (_instance == this)
			{
				_instance = null;
			}
		}

		/// <summary>
		/// Starts a new game
		/// </summary>
		public void StartGame()
		{
			_sfxPlayer.Subscribe(this);

			// Stopping first means a restart never runs two game cycles side by side.
			StopAllCoroutines();

			StartCoroutine(GameCycle());
		}

		/// <summary>
		/// Ends the game
		/// </summary>
		public void EndGame()
		{
			_sfxPlayer.Unsubscribe(this);

			_gameMode.IsPlaying = false;
		}

		/// <summary>
		/// Sets the game tile prefab
		/// </summary>
		public void SetGameTilePrefab(GameTile prefab)
		{
			_tileFactory.SetTilePrefabs(new List<GameTile>() { prefab} );
		}

		private IEnumerator GameCycle()
		{
			// The phases run in strict order. Each one waits until the previous coroutine has
			// finished.
			yield return _gameMode.StartGame();

			//Run the game mode while the game is not yet over
			yield return _gameMode.RunGame();

			//Execute the end game sequence
			yield return _gameMode.EndGame();
		}

		/// <summary>
		/// Subscribes a particular event with a callback
		/// </summary>
		public void SubscribeToEvent<T>(UnityAction<object, object> onTriggerCallback)
		{
			// Events are keyed by typeof(T). If the key already exists, the callback is removed
			// before it is added again, so subscribing twice still fires it only once.
			if (!_gameEvents.TryGetValue(typeof(T), out UnityEvent<object, object> thisEvent))
			{
				//If key not found - create it
				UnityEvent<object, object> newEvent = new UnityEvent<object, object>();
				_gameEvents.Add(typeof(T), newEvent);

				newEvent.AddListener(onTriggerCallback);
			}
			else
			{
				//If key found - use it
				thisEvent.RemoveListener(onTriggerCallback);
				thisEvent.AddListener(onTriggerCallback);
			}
		}

		/// <summary>
		/// Unsubscribes a particular event
		/// </summary>
		public void UnsubscribeFromEvent<T>(UnityAction<object, object> onTriggerCallback)
		{
			if (_gameEvents.TryGetValue(typeof(T), out UnityEvent<object, object> thisEvent))
			{
				thisEvent.RemoveListener(onTriggerCallback);
			}
		}

		/// <summary>
		/// Triggers a registered game event
		/// </summary>
		public void TriggerEvent<T>(T type, object value = null)
		{
			// The key is the compile-time T, not the runtime type of the argument. A type with no
			// subscribers is ignored. Listeners receive the argument first and the value second.
			if (_gameEvents.TryGetValue(typeof(T), out UnityEvent<object, object> thisEvent))
			{
				thisEvent?.Invoke(type, value);
			}
		}
	}
}
