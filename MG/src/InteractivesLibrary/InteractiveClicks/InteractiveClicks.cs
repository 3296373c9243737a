/*
 * Runs a click puzzle: each entry in _objectsToClick must be clicked, in list order when
 * _isClicksInOrder is set, and _fakeObjects act as decoys. A right click runs the entry's
 * StepsOnRightClick; OnClickEnd then marks the entry, advances CurrentId, saves and checks the win
 * (CurrentId equals the entry count). A wrong click runs the object's own wrong steps, or else the
 * shared ones, and can reset progress through ResetInteractive when _isResettable is set. Each
 * click handler takes the LockController lock first. OnClickEnd, ResetInteractive or a direct
 * unlock releases it.
 */
using System;
using System.Collections.Generic;

using DG.Tweening;

using Newtonsoft.Json;

using UnityEngine;

using UnityEngine.UI;

using UnityEngine.EventSystems;

using Interactives;

namespace InteractivesLibrary.InteractiveClicks
{
/// <summary>
/// Interactive with clicks by object.
/// </summary>
public class InteractiveClicks : InteractiveWithState<InteractiveClicks.State>
{
	#region Classes
	[Serializable]
	public class ClickObject
	{
		public PointerEventsHandler Handler;
		public List<ActionStep> StepsOnWrongClick;
	}

	[Serializable]
	public class TrueClickObject : ClickObject
	{
		public List<ActionStep> StepsOnRightClick;
	}
	#endregion
	#region Variables
	[SerializeField, Header("disable clicked?")]
	private bool _isDisableCorrectClicks;

	[SerializeField] private bool _isClicksInOrder;
	[SerializeField] private bool _isResettable;
	[SerializeField] private List<ActionStep> _stepsOnWrongClick;
	[SerializeField] private List<ActionStep> _stepsOnReset;

	[SerializeField, Header("in right order")]
	private TrueClickObject[] _objectsToClick;

	[SerializeField] private ClickObject[] _fakeObjects;
	#endregion
	#region OO

	/// <summary>
	/// IsClicked has one flag per entry, and CurrentId counts right clicks, which in ordered mode
	/// is also the next expected index.
	/// </summary>
	public class State
	{
		public bool[] IsClicked;
		public int CurrentId;
	}

	#endregion
	public void Start()
	{
		for (int i = 0; i < _objectsToClick.Length; i++)
		{
			// Each closure needs its own copy of the index; capturing the loop variable would give
			// every handler the final value.
			int id = i;
			bool wasItAdded = false;
			for (int j = 0; j < i; j++)
			{
				if (_objectsToClick[j].Handler == _objectsToClick[i].Handler)
				{
					wasItAdded = true;
					break;
				}
			}

			// A handler shared by several entries is subscribed only once, so one click does not
			// call OnClick several times.
			if (!wasItAdded)
			{
				_objectsToClick[i].Handler.OnMouseClick += (a) => OnClick(id);
			}
		}

		if (_fakeObjects != null)
		{
			for (int i = 0; i < _fakeObjects.Length; i++)
			{
				int id = i;
				_fakeObjects[i].Handler.OnMouseClick += (a) => OnFakeClick(id);
			}
		}
	}

	protected override State GetDefaultState()
	{
		return new State()
		{
			IsClicked = new bool[_objectsToClick.Length],
			CurrentId = 0
		};
	}

	public override List<GameObject> GetHintObject()
	{
		// In case of clicks in order.
		// Just highlight the next object in order.
		if (_isClicksInOrder)
		{
			var hintObject = new List<GameObject>();
			// In ordered mode, hints the entry at CurrentId.
			hintObject.Add(_objectsToClick[_state.CurrentId].Handler.gameObject);

			return hintObject;
		}
		// Highlight the first not clicked object.
		else
		{
			TrueClickObject firstObjectToHint = null;
			for (int i = 0; i < _objectsToClick.Length; i++)
			{
				if (_state.IsClicked[i] == false)
				{
					firstObjectToHint = _objectsToClick[i];
					break;
				}
			}

			var hintObject = new List<GameObject>();
			hintObject.Add(firstObjectToHint.Handler.gameObject);

			return hintObject;
		}
	}

	/// <summary>
	/// Replays StepsOnRightClick through Executor.Load for entries already clicked, so their
	/// visuals match the saved progress.
	/// </summary>
	protected override void LoadState()
	{
		for (int i = 0; i < _objectsToClick.Length; i++)
		{
			if (_state.IsClicked[i] == true)
			{
				TrueClickObject currentObject = _objectsToClick[i];
				Executor.Load(currentObject.StepsOnRightClick, null);

				if (_isDisableCorrectClicks)
				{
					currentObject.Handler.GetComponent<Image>().raycastTarget = false;
				}
			}
		}

		if (CheckWin())
		{
			Win();
		}
	}

	protected override bool CheckWin()
	{
		return _objectsToClick.Length == _state.CurrentId;
	}

	protected override void Win()
	{
		_winAction.SetActive(true);
	}

	/// <summary>
	/// The lock taken here is released by ResetInteractive when reset is on, otherwise directly once
	/// the wrong steps finish or when no wrong steps are set.
	/// </summary>
	public void OnFakeClick(int id)
	{
		LockController.Instance.Lock(this);
		ClickObject currentFakeObject = _fakeObjects[id];
		
		// The decoy's own wrong steps take precedence; the shared _stepsOnWrongClick run only when
		// it has none.
		if ((currentFakeObject.StepsOnWrongClick != null)&&(currentFakeObject.StepsOnWrongClick.Count != 0))
		{
			Executor.Execute(currentFakeObject.StepsOnWrongClick, gameObject, () =>
			{
				if (_isResettable)
				{
					ResetInteractive();
				}
				else
				{
					LockController.Instance.UnLock(this);
				}
			});
			return;
		}

		if ((_stepsOnWrongClick != null)&&(_stepsOnWrongClick.Count != 0))
		{
			Executor.Execute(_stepsOnWrongClick, gameObject, () =>
			{
				if (_isResettable)
				{
					ResetInteractive();
				}
				else
				{
					LockController.Instance.UnLock(this);
				}
			});
			return;
		}

		LockController.Instance.UnLock(this);
	}

	public void OnClick(int id)
	{
		LockController.Instance.Lock(this);

		TrueClickObject currentObject = _objectsToClick[id];

		bool objectIsFound = false;
		// Maps a click to the first unclicked entry with the same handler. Example: entries 0 and
		// 2 share handler H; the first click on H counts as entry 0, the next as entry 2. After
		// that no entry is found and the click is wrong.
		for (int i = 0; i < _objectsToClick.Length; i++)
		{
			TrueClickObject checkedObject = _objectsToClick[i];
			if ((checkedObject.Handler == currentObject.Handler) && (_state.IsClicked[i] == false))
			{
				currentObject = checkedObject;
				id = i;
				objectIsFound = true;
				break;
			}
		}

		if (!objectIsFound)
		{
			if (currentObject.StepsOnWrongClick != null && currentObject.StepsOnWrongClick.Count != 0)
			{
				Executor.Execute(currentObject.StepsOnWrongClick, gameObject, () =>
				{
					// When no entry is left for this handler, a reset happens only in ordered,
					// resettable mode.
					if (_isResettable && _isClicksInOrder)
					{
						ResetInteractive();
					}
					else
					{
						OnClickEnd(id, false);
					}
				});
				return;
			}

			if (_stepsOnWrongClick != null && _stepsOnWrongClick.Count != 0)
			{
				Executor.Execute(_stepsOnWrongClick, gameObject, () =>
				{
					if (_isResettable && _isClicksInOrder)
					{
						ResetInteractive();
					}
					else
					{
						OnClickEnd(id, false);
					}
				});
				return;
			}

			OnClickEnd(id, false);
			return;
		}

		if (_isClicksInOrder)
		{
			// With a shared handler, id is the first unclicked entry using it, so a click is right
			// only if that entry is the one expected next.
			if (id == _state.CurrentId)
			{
				if (_isDisableCorrectClicks)
				{
					currentObject.Handler.GetComponent<Image>().raycastTarget = false;
				}

				Executor.Execute(currentObject.StepsOnRightClick, gameObject, () =>
				{
					OnClickEnd(id); 
				});
			}
			else
			{
				if (currentObject.StepsOnWrongClick != null && currentObject.StepsOnWrongClick.Count != 0)
				{
					Executor.Execute(currentObject.StepsOnWrongClick, gameObject, () =>
					{
						if (_isResettable)
						{
							ResetInteractive();
						}
						else
						{
							OnClickEnd(id, false);
						}
					});
					return;
				}

				if (_stepsOnWrongClick != null && _stepsOnWrongClick.Count != 0)
				{
					Executor.Execute(_stepsOnWrongClick, gameObject, () =>
					{
						if (_isResettable)
						{
							ResetInteractive();
						}
						else
						{
							OnClickEnd(id, false);
						}
					});
					return;
				}

				OnClickEnd(id, false);
			}
		}
		else
		{
			// In unordered mode, any unclicked entry counts as right.
			if (_isDisableCorrectClicks)
			{
				currentObject.Handler.GetComponent<Image>().raycastTarget = false;
			}

			Executor.Execute(currentObject.StepsOnRightClick, gameObject, () =>
			{
				OnClickEnd(id);
			});
		}
	}

	/// <summary>
	/// A wrong click (isRight false) only releases the lock.
	/// </summary>
	private void OnClickEnd(int id, bool isRight = true)
	{
		if (isRight)
		{
			_state.IsClicked[id] = true;
			_state.CurrentId++;
			SaveState();

			if (CheckWin())
			{
				Win();
			}
		}

		LockController.Instance.UnLock(this);
	}

	private void ResetInteractive()
	{
		// Raycasts are turned back on for all entries because every entry becomes clickable again.
		if (_isDisableCorrectClicks)
		{
			for (int i = 0; i < _objectsToClick.Length; i++)
			{
				_objectsToClick[i].Handler.GetComponent<Image>().raycastTarget = true;
			}
		}

		if ((_stepsOnReset != null) && (_stepsOnReset.Count != 0))
		{
			Executor.Execute(_stepsOnReset, gameObject, () =>
			{
				// Progress is cleared only after the reset steps finish, and then saved.
				_state = GetDefaultState();
				SaveState();
				LockController.Instance.UnLock(this);
			});
			return;
		}

		_state = GetDefaultState();
		SaveState();
		LockController.Instance.UnLock(this);
	}
}
}
