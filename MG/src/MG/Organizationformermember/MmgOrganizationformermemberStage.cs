/*
 * Jigsaw stage where pieces are dragged onto target colliders and can be turned with a rotate
 * button while held. State keeps each piece's last local position, its turn index and whether it
 * has been placed. A correct drop marks the slot, reports the state and moves the piece onto its
 * target before the win check, while a wrong drop only records where the piece now lies. _current
 * is the held piece, between begin-drag and end-drag, and is what the rotate and background
 * buttons act on.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using MG.Base;

namespace MG.Organizationformermember
{
	public class MmgOrganizationformermemberStage : AMgStageController<MmgOrganizationformermemberStage.State>
	{
		[SerializeField] private MmgOrganizationformermemberPuzzle[] _puzzles;
		[SerializeField] private Collider2D[] _targets;
		[SerializeField] private int[] _defaultAngles;
		[SerializeField] private Button _rotateBtn;
		[SerializeField] private Button _backgroundBtn;
		[SerializeField] private RectTransform _avalibleRect;
		[SerializeField] private RectTransform _rectToReturn;

		[SerializeField] private CanvasGroup _puzzlesGroup;
		[SerializeField] private CanvasGroup _puzzlesInPlaceGroup;
		[SerializeField] private CanvasGroup _stageCanvasGroup;
		[SerializeField] private AudioClip _startDragSfx;
		[SerializeField] private AudioClip _stopDragSfx;

		private int _correctPuzzles;
		private MmgOrganizationformermemberPuzzle _current;

		/// <summary>
		/// Filled in Init from the scene layout, so Init must run before GetDefaultState.
		/// </summary>
		private Vector2[] _puzzlesDefaultPosition;
		
		public class Position
		{
			public float x;
			public float y;
			public int angle;

			
			/// <summary>
			/// The conversion drops angle.
			/// </summary>
			public static implicit operator Vector2(Position p) => new Vector2(p.x, p.y);

			public Position(float x, float y, int angle)
			{
				this.x = x;
				this.y = y;
				this.angle = angle;
			}

		}
		public class State : IMgStageState
		{
			public Position[] Positions;
			/// <summary>
			/// True once the piece at that index is placed on its target.
			/// </summary>
			public bool[] Slots;
		}

		public override void Init()
		{
			_rotateBtn.onClick.AddListener(OnRotateBtnClick);
			_backgroundBtn.onClick.AddListener(OnBackgroundClick);
			
			_puzzlesDefaultPosition = new Vector2[_puzzles.Length];
			for (int i = 0; i < _puzzles.Length; i++)
			{
				var p = _puzzles[i];
				_puzzlesDefaultPosition[i] = p.transform.localPosition;
				
				p.OnBeginDrag += OnPuzzleBeginDrag;
				p.OnEndDrag += OnPuzzleEndDrag;
			}
		}

		public override IMgStageState GetDefaultState()
		{
			var state = new State()
			{
				Slots = new bool[_puzzles.Length],
				Positions = new Position[_puzzles.Length]
			};

			for (int i = 0; i < _puzzles.Length; i++)
			{
				// _defaultAngles and _targets share the puzzle index and must be at least as long.
				state.Positions[i] = new Position(_puzzlesDefaultPosition[i].x, _puzzlesDefaultPosition[i].y, _defaultAngles[i]);
			}
			
			return state;
		}

		public override void UpdateState(State state)
		{
			_state = state;
			// Recounted from Slots so CheckWin matches the restored state.
			_correctPuzzles = 0;
			for (int i = 0; i < _puzzles.Length; i++)
			{
				var slot = _state.Slots[i];
				var p = _puzzles[i];
				// Placed pieces are drawn at their target; others are drawn at their saved
				// position.
				var pos = slot
					? (Vector2)_targets[i].transform.localPosition
					: _state.Positions[i];

				p.Init(_targets[i], _state.Positions[i].angle, pos, _avalibleRect, _rectToReturn);
				// Placed pieces sit in their own group and are not clickable.
				p.transform.SetParent(slot ? _puzzlesInPlaceGroup.transform : _puzzlesGroup.transform);
				p.transform.localScale = new Vector3(1, 1, 1);
				p.SetClickable(!slot);

				if (slot)
				{
					_correctPuzzles++;
				}
			}
		}

		public override void SetVisibleForReset(bool isVisible, Action onComplete = null)
		{
			// The 0.5 second fade runs both ways; onComplete waits for it.
			_stageCanvasGroup.DOFade(isVisible ? 1 : 0, 0.5f).OnComplete(() =>
			{
				onComplete?.Invoke();
			});
		}

		public override bool CheckWin()
		{
			return _correctPuzzles == _puzzles.Length;
		}

		public override IEnumerator Skip(bool isChained)
		{
			// SetCorrectPuzzle raises _correctPuzzles on every call, even for pieces already
			// placed, so the count is set exactly below.
			for (int i = 0; i < _puzzles.Length; i++)
			{
				SetCorrectPuzzle(i);
			}

			yield return new WaitForSeconds(0.5f);
			
			_correctPuzzles = _puzzles.Length;
			
			if (CheckWin())
			{
				OnStageCompleted?.Invoke();
			}
		}

		private void OnPuzzleBeginDrag(MmgOrganizationformermemberPuzzle piece)
		{
			AudioSystem.Instance.PlayEffectSound(_startDragSfx);
			// No piece can be picked up while one is held.
			for (int i = 0; i < _puzzles.Length; i++)
			{
				var p = _puzzles[i];
				p.SetClickable(false);
			}

			_current = piece;
		}

		private void OnPuzzleEndDrag(MmgOrganizationformermemberPuzzle puzzle, bool isCorrect)
		{
			AudioSystem.Instance.PlayEffectSound(_stopDragSfx);
			var index = Array.IndexOf(_puzzles, puzzle);
			
			_current = null;
			if (isCorrect)
			{
				// The win is only checked once the move animation finishes.
				SetCorrectPuzzle(index, () =>
				{
					if (CheckWin())
					{
						OnStageCompleted?.Invoke();
					}
				});
			}
			else
			{
				// Stores local position, as the default and restore use local positions.
				_state.Positions[index].x = puzzle.transform.localPosition.x;
				_state.Positions[index].y = puzzle.transform.localPosition.y;

				OnStateUpdate?.Invoke(_state);
			}

			// Runs right away; a correct drop runs the same refresh again after its move.
			for (int i = 0; i < _puzzles.Length; i++)
			{
				var p = _puzzles[i];
				p.SetClickable(!_state.Slots[i]);
			}
		}

		private void OnRotateBtnClick()
		{
			// The rotate and background buttons only act while a piece is held.
			if (_current == null) return;
			
			LockController.Instance.Lock(this);
			var id = Array.IndexOf(_puzzles, _current);
			var angle = _state.Positions[id].angle;
			// Cycles 0, 1, 2, 3, then back to 0.
			angle = angle >= 3 ? 0 : angle + 1;
			_current.Rotate(angle, () =>
			{
				LockController.Instance.UnLock(this);
				// The state takes the new turn only when the rotation ends, under the input lock.
				_state.Positions[id].angle = angle;
			}, 0.25f);
		}

		private void OnBackgroundClick()
		{
			if (_current == null) return;
			
			// Ends the drag as not correct and drops the reference.
			_current.EndDrag(false);
			_current = null;
		}

		private void SetCorrectPuzzle(int index, Action onCompleteMove = null)
		{
			// Marked and reported before the move animation, so saved state already shows the
			// piece placed.
			_state.Slots[index] = true;
			_correctPuzzles++;
			
			OnStateUpdate?.Invoke(_state);
			
			var puzzle = _puzzles[index];
			puzzle.MoveToTarget(true, () =>
			{
				for (int i = 0; i < _puzzles.Length; i++)
				{
					var p = _puzzles[i];
					p.SetClickable(!_state.Slots[i]);
				}

				// Keeps world position, so the piece stays where the move left it when it joins
				// the placed group.
				puzzle.transform.SetParent(_puzzlesInPlaceGroup.transform, true);
				
				onCompleteMove?.Invoke();
			}, 0.25f);
		}

		public override event Action<IMgStageState> OnStateUpdate;
		public override event Action OnStageCompleted;
		public override event Action OnStageFailed = () => { };
	}
}
