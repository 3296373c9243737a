/*
 * Runs a tile-swapping puzzle with a ring of external slots and a set of internal slots. The state
 * stores tile ids, which are indexes into _tiles: ExternalSlots[i] is the tile at external slot i,
 * and InternalSlots[j] is the tile at internal slot j. Clicking a tile swaps it between an
 * internal slot and an external slot linked to it, and the arrows rotate the external ring. The
 * stage is won when every internal slot holds a win tile. LockController blocks input while each
 * swap or rotation animates, and the state is published after the animation ends.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using MG.Base;
using UnityEngine;
using DG.Tweening;
using Utilities;

namespace MG.Clueslocation
{
	public class MgClueslocationStage : AMgStageController<MgClueslocationStage.State>
	{
        #region Constants
		private const float TWEEN_DURATION = 0.5f;
        #endregion

		#region Serialize Fields
		[SerializeField]
		private MgClueslocationTile[] _tiles;
		[SerializeField]
		private Transform[] _externalSlots;
		[SerializeField]
		private InternalSlot[] _internalSlots;
        #endregion

        #region Events
		public override event Action<IMgStageState> OnStateUpdate;
		public override event Action OnStageCompleted;
		public override event Action OnStageFailed = () => { };
        #endregion

        #region Methods
		public override void Init()
		{
			// If the configuration fails either check, the method returns before any tile is
			// initialized.
			if (_tiles.Length != _externalSlots.Length + _internalSlots.Length)
			{
				Debug.LogWarning("Tiles' length must be equal to ExternalSlots' length + InternalSlots' length.",
					gameObject);
				return;
			}
			if (_internalSlots.Length != _tiles.Count(t => t.IsWinTile))
			{
				Debug.LogWarning("Number of win-tiles must be equal to the InternalSlots' length.", gameObject);
				return;
			}
			for (int i = 0; i < _tiles.Length; i++)
			{
				_tiles[i].Init(i, TWEEN_DURATION);
			}
		}

        public override IMgStageState GetDefaultState()
        {
			State defaultState = new()
			{ 
				ExternalSlots = new int[_externalSlots.Length],
				InternalSlots = new int[_internalSlots.Length] 
			};
			int exCount = 0;
			int inCount = 0;

			// Non-win tiles fill the internal slots first, so the start is never solved. For
			// example, with five tiles, two internal slots and win tiles 1 and 3, the loop gives
			// internal [0, 2] and external [1, 3, 4]. Both arrays are then shuffled.
			for (int i = 0; i < _tiles.Length; i++)
			{
				if (!_tiles[i].IsWinTile && inCount < _internalSlots.Length)
				{
					defaultState.InternalSlots[inCount] = i;
					inCount++;
				}
				else
				{
					defaultState.ExternalSlots[exCount] = i;
					exCount++;
				}
			}
			defaultState.ExternalSlots.Shuffle();
			defaultState.InternalSlots.Shuffle();
			return defaultState;
        }

		public override void UpdateState(State state)
		{
			_state = state;
			// Each tile is placed at the slot position its state entry names. The win overlay is
			// turned on only for tiles in internal slots, and internal win tiles apply their win
			// steps without animation.
			for (int i = 0;  i < _state.ExternalSlots.Length; i++)
			{
				_tiles[_state.ExternalSlots[i]].transform.localPosition = _externalSlots[i].localPosition;
				_tiles[_state.ExternalSlots[i]].SwitchWinAdd(false);
			}
			for (int i = 0; i < _state.InternalSlots.Length; i++)
			{
				_tiles[_state.InternalSlots[i]].transform.localPosition = _internalSlots[i].InternalSlotTransform.localPosition;
                _tiles[_state.InternalSlots[i]].SwitchWinAdd(true);
                if (_tiles[_state.InternalSlots[i]].IsWinTile)
				{
					_tiles[_state.InternalSlots[i]].LoadWinSteps();
				}
            }
        }

		public override void SetVisibleForReset(bool isVisible, Action onComplete = null)
		{
			// Only tile 0 carries the callback. Every fade uses the same duration, so the other
			// fades end at about the same time.
			for (int i = 1; i < _tiles.Length; i++)
			{
				_tiles[i].AnimateAlpha(isVisible? 1 : 0);
			}
			_tiles[0].AnimateAlpha(isVisible ? 1 : 0, () => 
			{
				onComplete?.Invoke();
			});
		}

        public override bool CheckWin()
        {
			
            // The stage is won when no internal slot holds a non-win tile.
            return !Array.Exists(_state.InternalSlots, t => !_tiles[t].IsWinTile);
        }

		public override IEnumerator Skip(bool isChained)
		{
			Dictionary<int, int> swapIndexes = new();
			for (int i = 0;  i < _state.ExternalSlots.Length; i++)
			{
				if (_tiles[_state.ExternalSlots[i]].IsWinTile)
				{
					// finding first not winning wrong tile to swap with
					int stateSwapIndex = Array.FindIndex(_state.InternalSlots, t => !_tiles[t].IsWinTile);
					swapIndexes.Add(_state.InternalSlots[stateSwapIndex], _state.ExternalSlots[i]);
					SwapTilesState(stateSwapIndex, i);
				}
			}

			OnStateUpdate?.Invoke(_state);

			// The pairs animate one at a time: both tiles fade out, swap positions, and fade back
			// in. The win tile then shows its overlay and plays its skip steps before the next
			// pair starts.
			foreach (KeyValuePair<int, int> pair in swapIndexes)
			{
                bool readyForNextStep = false;
				_tiles[pair.Key].AnimateAlpha(0);
				_tiles[pair.Value].AnimateAlpha(0, () =>
				{
					Vector2 entry = _tiles[pair.Key].transform.localPosition;
					_tiles[pair.Key].transform.localPosition = _tiles[pair.Value].transform.localPosition;
					_tiles[pair.Value].transform.localPosition = entry;
					_tiles[pair.Key].AnimateAlpha(1);
					_tiles[pair.Value].AnimateAlpha(1, () => 
					{ 
						_tiles[pair.Value].SwitchWinAdd(true);
						_tiles[pair.Value].PlaySkipSteps(() => readyForNextStep = true);
                    });
				});
				yield return new WaitWhile(() => !readyForNextStep);
			}

			if (CheckWin())
			{
				OnStageCompleted?.Invoke();
			}
		}

        public void OnTileClick(MgClueslocationTile clickedTile)
		{
			// This runs after the swap animation ends, and it is the only place the lock taken
			// below is released on a successful click.
			void OnAfterSwap()
			{
				OnStateUpdate?.Invoke(_state);
				LockController.Instance.UnLock(this);

				if (CheckWin())
				{
					OnStageCompleted?.Invoke();
				}
			}
			LockController.Instance.Lock(this);
			MgClueslocationTile targetTile = null;
			int clickedInternalSlotIndex = Array.IndexOf(_state.InternalSlots, clickedTile.Id);
			// A clicked internal tile swaps with the tile at the first external index linked to
			// its slot. Slots with no links release the lock and do nothing.
			if (clickedInternalSlotIndex != -1)
			{
				if (_internalSlots[clickedInternalSlotIndex].ExternalSlotsIndexes == null || _internalSlots[clickedInternalSlotIndex].ExternalSlotsIndexes.Length == 0)
				{
					LockController.Instance.UnLock(this);
					return;
				}
				int targetExternalIndex = _internalSlots[clickedInternalSlotIndex].ExternalSlotsIndexes[0];
				targetTile = _tiles[_state.ExternalSlots[targetExternalIndex]];
				SwapTilesState(clickedInternalSlotIndex, targetExternalIndex);
				SwapTilesAnimation(clickedTile, targetTile, OnAfterSwap);
				return;
			}

			int clickedExternalSlotIndex = Array.IndexOf(_state.ExternalSlots, clickedTile.Id);
			// A clicked external tile swaps with the first internal slot whose links contain this
			// external position. If no slot links it, nothing happens.
			int stateSlotIndex = Array.FindIndex(_internalSlots, s => s.ExternalSlotsIndexes.Contains(clickedExternalSlotIndex));
			if (stateSlotIndex == -1)
			{
				LockController.Instance.UnLock(this);
				return;
			}
			targetTile = _tiles[_state.InternalSlots[stateSlotIndex]];
			SwapTilesState(stateSlotIndex, clickedExternalSlotIndex);
			SwapTilesAnimation(targetTile, clickedTile, OnAfterSwap);
		}

		private void SwapTilesState(int internalSlotIndex, int externalSlotIndex)
		{
			int entry = _state.InternalSlots[internalSlotIndex];
			_state.InternalSlots[internalSlotIndex] = _state.ExternalSlots[externalSlotIndex];
			_state.ExternalSlots[externalSlotIndex] = entry;
		}

		/// <summary>
		/// tile1 must be the tile leaving the internal slot and tile2 the one entering it. tile2
		/// gets the overlay and, if it is a win tile, plays its win steps before onComplete.
		/// </summary>
		private void SwapTilesAnimation(MgClueslocationTile tile1, MgClueslocationTile tile2, Action onComplete = null)
		{
			Vector2 tile1Position = tile1.transform.localPosition;
			Vector2 tile2Position = tile2.transform.localPosition;
			tile1.transform.DOLocalMove(tile2Position, TWEEN_DURATION);
			tile2.transform.DOLocalMove(tile1Position, TWEEN_DURATION).OnComplete(() => 
			{
				tile1.SwitchWinAdd(false);
				tile2.SwitchWinAdd(true);
				if (tile2.IsWinTile)
				{
					tile2.PlayWinSteps(() => onComplete?.Invoke());
                }
				else
				{
					onComplete?.Invoke();
				}
			});
		}

		public void OnArrowClick(int direction)
		{
			LockController.Instance.Lock(this);
			ShiftState(direction);
			// Tiles move to their new slots after the state rotates. The tween for slot 0 carries
			// the unlock, and every tween uses the same duration.
			for (int i = 1; i < _state.ExternalSlots.Length; i++)
			{
				_tiles[_state.ExternalSlots[i]].transform.DOLocalMove(_externalSlots[i].localPosition, TWEEN_DURATION);
			}
			_tiles[_state.ExternalSlots[0]].transform.DOLocalMove(_externalSlots[0].localPosition, TWEEN_DURATION)
				.OnComplete(() =>
				{
					OnStateUpdate?.Invoke(_state);
					LockController.Instance.UnLock(this);
				});
		}

		private void ShiftState(int direction)
		{
			// A positive direction rotates left, so [a, b, c] becomes [b, c, a]. Zero or a
			// negative direction rotates right, so [a, b, c] becomes [c, a, b].
			if (direction > 0)
			{
				int entry = _state.ExternalSlots[0];
				for (int i = 0; i < _state.ExternalSlots.Length - 1; i++)
				{
					_state.ExternalSlots[i] = _state.ExternalSlots[i + 1];
				}
				_state.ExternalSlots[_state.ExternalSlots.Length - 1] = entry;
			}
			else
			{
				int entry = _state.ExternalSlots[_state.ExternalSlots.Length - 1];
				for (int i = _state.ExternalSlots.Length - 1; i > 0; i--)
				{
					_state.ExternalSlots[i] = _state.ExternalSlots[i - 1];
				}
				_state.ExternalSlots[0] = entry;
			}
		}
        #endregion

        #region Classes
        public class State : IMgStageState
        {
            public int[] ExternalSlots;
            public int[] InternalSlots;
        }

		[Serializable]
		public class InternalSlot
		{
			public Transform InternalSlotTransform;
			/// <summary>
			/// These are external slot positions, not tile ids. Only the first entry is used when
			/// an internal tile is clicked.
			/// </summary>
			public int[] ExternalSlotsIndexes;
		}
        #endregion
    }
}
