/*
 * Runs a drag-and-drop puzzle in which each piece either lies loose or is snapped onto its target
 * slot. The saved state holds a placed flag and a loose position per piece, so UpdateState can
 * rebuild the whole layout. Init must run before GetDefaultState, because default positions are
 * captured there. In chain mode, only the next piece in index order has an active target.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using MG.Base;

namespace MG.Paulsstory
{
	public class MgPaulsstoryStage : AMgStageController<MgPaulsstoryStage.State>
	{
		[SerializeField]
		private CanvasGroup _puzzlesGroup;
		[SerializeField]
		private CanvasGroup _puzzlesInPlaceGroup;
		[SerializeField]
		private CanvasGroup[] _inOrderAppearingCanvasGroups;
		[SerializeField]
		private PuzzleData[] _puzzlesData;
		[SerializeField]
		private CanvasGroup _StageCanvasGroup;
		[SerializeField]
		private bool _isInChain;
		public bool _isDisableNotCurrent;
		[SerializeField]
		private AudioClip _startDragSfx;
		[SerializeField]
		private AudioClip _stopDragSfx;

		private int _correctPuzzles;
		private Vector2[] _puzzlesDefaultPosition;

		public override event Action<IMgStageState> OnStateUpdate;

		public override event Action OnStageCompleted;
		public override event Action OnStageFailed = () => { };

		public override void Init()
		{
			// Captures each piece's starting world position as its default and assigns the piece
			// its array index as Id.
			_puzzlesDefaultPosition = new Vector2[_puzzlesData.Length];
			for (int i = 0; i < _puzzlesData.Length; i++)
			{
				var puzzle = _puzzlesData[i].Puzzle;
				_puzzlesDefaultPosition[i] = puzzle.transform.position;

				puzzle.Init();
				puzzle.Id = i;
				puzzle.OnBeginDrag += OnPuzzleBeginDrag;
				puzzle.OnEndDrag += OnPuzzleEndDrag;
			}
		}

		public override IMgStageState GetDefaultState()
		{
			var state = new State();
			state.Slots = new bool[_puzzlesData.Length];
			state.Positions = new Position[_puzzlesData.Length];
			for (int i = 0; i < _puzzlesData.Length; i++)
			{
				state.Positions[i] = (Position)_puzzlesDefaultPosition[i];
			}
			return state;
		}

		public override void UpdateState(State state)
		{
			_state = state;
			// The placed count is recounted from the slots while the layout is rebuilt.
			_correctPuzzles = 0;

			for (int i = 0; i < _puzzlesData.Length; i++)
			{
				var inPlace = _state.Slots[i];
				var puzzle = _puzzlesData[i].Puzzle;
				puzzle.transform.SetParent(inPlace ? _puzzlesInPlaceGroup.transform : _puzzlesGroup.transform);

				puzzle.transform.position = inPlace ?
					puzzle.TargetCollider.transform.position :
					(Vector3)_puzzlesDefaultPosition[i];

				puzzle.SetClickable(!inPlace);
				if (inPlace)
				{
					_correctPuzzles++;
				}
				else if (_isInChain)
				{
					// In chain mode a loose piece whose index differs from the count placed so far
					// is not next in line. With slots [true,false,false], piece 1 (i=1, count 1)
					// stays usable, while piece 2 loses its target and may be hidden.
					if (_correctPuzzles != i)
					{
						if (_isDisableNotCurrent)
						{
							puzzle.gameObject.SetActive(false);
						}

						puzzle.TargetCollider.gameObject.SetActive(false);
					}
				}
				else
				{
					// Outside chain mode, loose pieces return to their saved drop position; in
					// chain mode they stay at their default.
					puzzle.transform.position = (Vector2)_state.Positions[i];
				}

				if (_puzzlesData[i].OnDropAppearingCanvasGroup != null)
				{
					_puzzlesData[i].OnDropAppearingCanvasGroup.alpha = inPlace ? 1 : 0;
				}

				if (_puzzlesData[i].IsHideOnCorrectDrop)
				{
					puzzle.GetComponent<Image>().color = inPlace ? new Color(1, 1, 1, 0) : new Color(1, 1, 1, 1);
				}
			}

			if (_inOrderAppearingCanvasGroups != null)
			{
				for (int i = 0; i < _inOrderAppearingCanvasGroups.Length; i++)
				{
					// The first _correctPuzzles in-order groups are shown and the rest are hidden.
					_inOrderAppearingCanvasGroups[i].alpha = i < _correctPuzzles ? 1 : 0;
				}
			}
		}

		private void OnPuzzleBeginDrag(APuzzleBase piece)
		{
			StaticInstance<AudioSystem>.Instance.PlayEffectSound(_startDragSfx);
		}

		private void OnPuzzleEndDrag(APuzzleBase piece, bool isCorrect)
		{
			StaticInstance<AudioSystem>.Instance.PlayEffectSound(_stopDragSfx);

			if (isCorrect)
			{
				// The win check waits until the piece has finished moving onto its target.
				SetCorrectPuzzle(piece.Id, () =>
				{
					if (CheckWin())
					{
						OnStageCompleted?.Invoke();
					}
				});
			}
			else
			{
				// A wrong drop stores where the piece was left, but this raises no OnStateUpdate.
				_state.Positions[piece.Id] = (Position)(Vector2)piece.transform.position;
			}
		}

		public override void SetVisibleForReset(bool isVisible, Action onComplete = null)
		{
			_StageCanvasGroup.DOFade(isVisible ? 1 : 0, 0.5f).OnComplete(() =>
			{
				onComplete?.Invoke();
			});
		}

		public override bool CheckWin()
		{
			return _correctPuzzles == _puzzlesData.Length;
		}

		public override IEnumerator Skip(bool isChained)
		{
			for (int i = 0; i < _puzzlesData.Length; i++)
			{
				// Skip places only pieces whose collider is still enabled (not yet placed); it wins
				// only if that fills every slot.
				if (!_puzzlesData[i].Puzzle.IsColliderDisabled)
				{
					SetCorrectPuzzle(i);
				}
			}

			yield return new WaitForSeconds(0.5f);
			if (CheckWin())
			{
				OnStageCompleted?.Invoke();
			}
		}

		/// <summary>
		/// Marks the slot, fades in the in-order group at the current count before incrementing it,
		/// and publishes the state before the move animation starts. When the move completes, it
		/// reparents the piece and, in chain mode, reveals the next piece and its target. With 3
		/// pieces, placing index 0 reveals index 1; after the last placement the count equals the
		/// length, so index + 1 is not touched.
		/// </summary>
		private void SetCorrectPuzzle(int index, Action onCompleteMove = null)
		{
			_state.Slots[index] = true;
			if (_inOrderAppearingCanvasGroups != null &&
				_inOrderAppearingCanvasGroups.Length > _correctPuzzles)
			{
				_inOrderAppearingCanvasGroups[_correctPuzzles].DOFade(1, 0.2f);
			}

			_correctPuzzles++;

			OnStateUpdate?.Invoke(_state);

			var puzzle = _puzzlesData[index].Puzzle;
			puzzle.MoveToTarget(() =>
			{
				puzzle.transform.SetParent(_puzzlesInPlaceGroup.transform, true);
				if (_puzzlesData[index].OnDropAppearingCanvasGroup != null)
				{
					_puzzlesData[index].OnDropAppearingCanvasGroup.DOFade(1, 0.2f);
				}

				if (_puzzlesData[index].IsHideOnCorrectDrop)
				{
					puzzle.GetComponent<Image>().DOFade(0, 0.2f);
				}

				if (_isInChain && _correctPuzzles != _puzzlesData.Length)
				{
					if (_isDisableNotCurrent)
					{
						_puzzlesData[index + 1].Puzzle.GetComponent<Image>().color = new Color(1, 1, 1, 0);
						_puzzlesData[index + 1].Puzzle.GetComponent<Image>().DOFade(1, 0.2f);
						_puzzlesData[index + 1].Puzzle.gameObject.SetActive(true);
					}

					_puzzlesData[index + 1].Puzzle.TargetCollider.gameObject.SetActive(true);
				}

				onCompleteMove?.Invoke();
			}, 0.25f);
		}

		#region internal classes
		[Serializable]
		public class PuzzleData
		{
			public MgPaulsstoryPuzzle Puzzle;
			public CanvasGroup OnDropAppearingCanvasGroup;
			public bool IsHideOnCorrectDrop;
		}

		/// <summary>
		/// A plain float pair stored in the state. It converts to Vector2 implicitly and from
		/// Vector2 explicitly.
		/// </summary>
		public class Position
		{
			public float x;
			public float y;

			public Position(float x, float y)
			{
				this.x = x;
				this.y = y;
			}

			public static implicit operator Vector2(Position p) => new Vector2(p.x, p.y);
			public static explicit operator Position(Vector2 v) => new Position(v.x, v.y);
		}

		public class State : IMgStageState
		{
			public Position[] Positions;
			public bool[] Slots;
		}
		#endregion
	}
}
