/*
 * Connects the picture-piece board to the stage framework. The state is an array of grid cells,
 * one per piece, in VideoPieces order. BeginStage places each piece at its stored cell. After each
 * drag, the manager calls SaveState, which records positions, raises OnStateUpdate and raises
 * completion if every piece sits at its correct cell. Skip sends all pieces to their correct cells
 * and completes after a second if solved. EndStage locks the board.
 */
using System;
using System.Collections;
using System.Linq;
using MG.Base;
using UnityEngine;

public class MgVideoStage : AMgStageController<MgVideoStage.State>
{
	[SerializeField] private MgVideoPieceManager _videoPieceManager;

	public class State : IMgStageState
	{
		public MgVideoPiecePosition[] Pieces;
	}

	public override event Action<IMgStageState> OnStateUpdate;

	public override event Action OnStageCompleted;

	public override event Action OnStageFailed;

	public override void Init() { _videoPieceManager.Init(); }

	public override IMgStageState GetDefaultState()
	{
		var mgVideoState = new State();
		mgVideoState.Pieces = new MgVideoPiecePosition[_videoPieceManager.VideoPieces.Count];

		for (var i = 0; i < _videoPieceManager.VideoPieces.Count; i++)
		{
			var setPiece = _videoPieceManager.VideoPieces[i];

			// Stores the piece's InitialPosition object itself, not a copy.
			mgVideoState.Pieces[i] = setPiece.InitialPosition;
		}

		return mgVideoState;
	}

	public override void BeginStage(Action onComplete)
	{
		// The base runs before the pieces are placed.
		base.BeginStage(onComplete);

		for (var i = 0; i < _videoPieceManager.VideoPieces.Count; i++)
		{
			var setPiece = _videoPieceManager.VideoPieces[i];
			// The state needs an entry for every piece, or indexing fails.
			var setPosition = _state.Pieces[i];

			setPiece.CurrentPosition.PieceX = setPosition.PieceX;
			setPiece.CurrentPosition.PieceY = setPosition.PieceY;

			setPiece.transform.position =
				_videoPieceManager.GetPoint(setPiece.CurrentPosition.PieceX,
					setPiece.CurrentPosition.PieceY, setPiece.transform.position.z);
		}
	}

	public override void SetVisibleForReset(bool isVisible, Action onComplete)
	{
		// Runs only when made visible; the tweens are not awaited before onComplete.
		if (isVisible) foreach (var setPiece in _videoPieceManager.VideoPieces) setPiece.SetInitial();

		onComplete?.Invoke();
	}

	public override void EndStage(Action onComplete)
	{
		base.EndStage(onComplete);

		// Locks the board so no further drags start after the stage ends.
		_videoPieceManager.BoardLocked = true;
	}

	public override bool CheckWin()
	{
		return _videoPieceManager.VideoPieces.All(piece => piece.CurrentPosition.PieceX == piece.CorrectPosition.PieceX &&
		                                                   piece.CurrentPosition.PieceY == piece.CorrectPosition.PieceY);
	}

	public override IEnumerator Skip(bool isChained)
	{
		foreach (var setPiece in _videoPieceManager.VideoPieces) setPiece.SetCorrect();

		yield return new WaitForSeconds(1.0f);

		if (!CheckWin()) yield break;

		OnStageCompleted?.Invoke();
	}

	public override void UpdateState(State state) { _state = state; }

	public void SaveState()
	{
		for (var i = 0; i < _videoPieceManager.VideoPieces.Count; i++)
		{
			var setPiece = _videoPieceManager.VideoPieces[i];
			// Stores the piece's CurrentPosition object itself, so this entry follows the piece's
			// later moves.
			_state.Pieces[i] = setPiece.CurrentPosition;
		}

		OnStateUpdate?.Invoke(_state);

		// Completion is raised on every save while the board is solved.
		if (CheckWin()) OnStageCompleted?.Invoke();
	}
}
