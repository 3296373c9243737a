/*
 * Runs a puzzle stage in which the player selects a chess figurine and then clicks a map cell to
 * move it, and each figurine reports whether its move was right. The state keeps one flag per
 * figurine in RightMove, at the same index as in _figurines. A right move sets the selected
 * figurine's flag, and the stage completes once every flag is true. A wrong move fails the stage.
 * Init must run first so figurine and cell events reach this controller, and Skip plays the skip
 * animation of each unsolved figurine one after another.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MG.Base;
using UnityEngine;

namespace MG.Chessburglaryplan
{
	public class ChessburglaryplanContoller : AMgStageController<ChessburglaryplanContoller.State>
	{
        #region Serialize Fields 
		[SerializeField]
		private ChessFigurine _selected;

		[SerializeField]
		private List<ChessFigurine> _figurines;
		[SerializeField]
		private List<Cell> _map;
		[SerializeField]
		private List<ActionStep> _onReset;


		#endregion

		#region Events

		public override event Action<IMgStageState> OnStateUpdate;
		public override event Action OnStageCompleted;
		public override event Action OnStageFailed;
		#endregion

		#region Metods
		public override void Init()
		{
			foreach (var item in _figurines)
			{
				item.Init();
				item.OnMove += CountMoves;
				item.OnSelect += OnChessSelected;
			}

			foreach (var item in _map)
				item.OnMouseClick += MakeAMove;


		}

		public override IMgStageState GetDefaultState()
		{
			// One false flag is added per figurine, so RightMove.Count matches _figurines.Count
			// and both lists share indexes.
			State defState = new() { RightMove = new(),IsSkiped = false};

			for(int i = 0; i < _figurines.Count; i++)
				defState.RightMove.Add(false);

            

            return defState;
		}


		public override void SetVisibleForReset(bool isVisible, Action onComplete)
		{
		  
			// The last figurine is handled apart from the loop so that onComplete is passed only
			// once, after the reset steps have run and that figurine's visibility change ends.
			int last = _figurines.Count - 1;
			for(int i = 0; i < last; i++)
			{
				_figurines[i].SetVisiblePossibleMoves(false);
				_figurines[i].SetVisible(isVisible);
			}
		  _figurines[last].SetVisiblePossibleMoves(false);
		  Executor.Execute(_onReset,null, () => { _figurines[last].SetVisible(isVisible, onComplete); if (_figurines.Count < 1) onComplete?.Invoke(); } );
			
		}

		/// <summary>
		/// An empty RightMove list counts as a win.
		/// </summary>
		public override bool CheckWin()
		{
			foreach (var move in _state.RightMove)
			{
				if (!move)
					return false;
			}

			return true;
		}
		public override IEnumerator Skip(bool isChained)
		{
			_state.IsSkiped = true;

            OnStateUpdate?.Invoke(_state);

            // This flag chains the animations: each unsolved figurine waits until the deselect
            // animation or the previous figurine's skip has reported completion.
            bool isAnimationPlaiing = false;

			if(_selected != null)
			{
				isAnimationPlaiing = true;
				_selected.SetVisiblePossibleMoves(false, () => { _selected = null; isAnimationPlaiing = false; });
			}


			for (int i = 0; i < _state.RightMove.Count; i++)
			{
				if (!_state.RightMove[i])
				{
					yield return new WaitWhile(() => isAnimationPlaiing);
					isAnimationPlaiing = true;
					_figurines[i].Skip(() => isAnimationPlaiing = false);
				}
               
			}
		}

		public override void UpdateState(State state)
		{
			// Every figurine is hidden, moved to its start or win position according to its flag,
			// and then shown again. A state saved mid-skip resumes the skip.
			_state = state;
			//обнолвение состояния при обновлении 
			foreach (var item in _figurines)
				item.SetVisible(false);

			for(int i = 0; i < _state.RightMove.Count; i++)
			{
				if (!_state.RightMove[i])
					_figurines[i].SetStartPosition();
				else
					_figurines[i].SetWinPosition();
			}
			foreach (var item in _figurines)
				item.SetVisible(true);

			if (_state.IsSkiped)
				StartCoroutine(Skip(IsSkippableInChain));
        }

		#endregion
		private void OnChessSelected(ChessFigurine figurine)
		{
			// Clicking the selected figurine deselects it, and clicking another one first hides
			// the old figurine's moves. _selected changes only inside the callback, after the hide
			// animation ends.
			if (_selected == figurine)
				_selected.SetVisiblePossibleMoves(false, () => _selected = null);
			else if (_selected != null)
				_selected.SetVisiblePossibleMoves(false, ()  => { _selected = figurine; _selected.SetVisiblePossibleMoves(true); });
			else
			{
				_selected = figurine;
				_selected.SetVisiblePossibleMoves(true);
			}

				
		}
		private void CountMoves(bool state)
		{
			if (state)
			{
				// This relies on _selected still pointing at the figurine that moved, because the
				// flag index comes from its position in _figurines. For example, a right move by
				// the figurine at index 2 sets RightMove[2].
				_state.RightMove[_figurines.FindIndex(x => x == _selected)] = state;
              OnStateUpdate?.Invoke(_state);


                if (CheckWin())
					OnStageCompleted?.Invoke();
			}

			else
				OnStageFailed?.Invoke();

			// The selection is cleared after every move, whether it was right or wrong.
			_selected = null;
		}

		private void MakeAMove(Transform position, Cell target)
		{
			// Cell clicks do nothing while no figurine is selected.
			if(_selected != null)
				 _selected.MakeAMove(position, target);

		}
		#region AdditionClasses
		public class State : IMgStageState
		{
			public List<bool> RightMove;
			public bool IsSkiped;
		}
		#endregion

	}
}
