/*
 * A tile of the sliding grid puzzle that turns pointer drags into moves of whole columns or rows.
 * A press records the press point and starts a per-frame coroutine. Once the pointer is at least
 * MinMoveDelta from that point, the main axis of that first motion fixes the manager's selection
 * state. From then on the piece asks the manager to gather its line and slide it to the pointer.
 * Release ends the loop and asks the manager to snap the line and save. PieceManager must be set,
 * which the manager's Init does, before any press.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using Utilities;

public class MgVideoPiece : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
	[SerializeField] private SpriteRenderer _pieceImage;

	[field: SerializeField] public MgVideoPiecePosition InitialPosition { get; set; }

	/// <summary>
	/// Grid indices the piece occupies now: PieceX is the column anchor, PieceY the row anchor.
	/// </summary>
	[field: SerializeField] public MgVideoPiecePosition CurrentPosition { get; set; }

	/// <summary>
	/// The cell that counts as solved for this piece.
	/// </summary>
	[field: SerializeField] public MgVideoPiecePosition CorrectPosition { get; set; }

	public SpriteRenderer PieceImage { get { return _pieceImage; } }

	public MgVideoPieceManager PieceManager { get; set; }

	private Vector2 _setPosition;

	private Camera _mainCamera;

	private bool _isDragging;

	public Camera MainCamera { get; set; }

	public void OnPointerDown(PointerEventData eventData)
	{
		// While a snap tween runs the board is locked, so presses are ignored.
		if (PieceManager.BoardLocked) return;

		_setPosition = Helpers.GetMouseWorldPosition2D();

		_isDragging = true;

		StartCoroutine(PiecesDrag());
		StaticInstance<AudioSystem>.Instance.PlayEffectSound(PieceManager.SelectSound);
	}

	private IEnumerator PiecesDrag()
	{
		while (_isDragging)
		{
			var mousePosition = Helpers.GetMouseWorldPosition();

			if (Vector3.Distance(_setPosition, mousePosition) >= PieceManager.MinMoveDelta)
			{
				if (PieceManager.SelectionState == MgVideoSelectionStates.None)
				{
					// A mostly horizontal motion picks Column, which slides the pivot's whole
					// column sideways. For example, 30 right and 10 up picks Column. Equal offsets
					// pick neither, and the check repeats next frame.
					if (Mathf.Abs(_setPosition.x - mousePosition.x) > Mathf.Abs(_setPosition.y - mousePosition.y) &&
					    PieceManager.SelectionState != MgVideoSelectionStates.Row)
					{
						PieceManager.SelectionState = MgVideoSelectionStates.Column;
					}

					if (Mathf.Abs(_setPosition.x - mousePosition.x) < Mathf.Abs(_setPosition.y - mousePosition.y) &&
					    PieceManager.SelectionState != MgVideoSelectionStates.Column)
					{
						PieceManager.SelectionState = MgVideoSelectionStates.Row;
					}
				}

				if (PieceManager.SelectionState == MgVideoSelectionStates.Column)
				{
					// The manager gathers the line only once per drag, so calling this every frame
					// is harmless.
					PieceManager.SetMovePieces(this, false);
					PieceManager.MoveColumn(this, mousePosition);
				}

				if (PieceManager.SelectionState == MgVideoSelectionStates.Row)
				{
					PieceManager.SetMovePieces(this, true);
					PieceManager.MoveRow(this, mousePosition);
				}
			}

			yield return null;
		}
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		// The loop sees the cleared flag and ends on its next frame.
		_isDragging = false;

		StopCoroutine(PiecesDrag());

		// Snapping also makes the stage save and check for a win.
		PieceManager.SnapSelected();
		StaticInstance<AudioSystem>.Instance.PlayEffectSound(PieceManager.DeselectSound);
	}

	public void SetInitial()
	{
		CurrentPosition.PieceX = InitialPosition.PieceX;
		CurrentPosition.PieceY = InitialPosition.PieceY;

		// Tweens over half a second to the anchor point of the initial cell, keeping the current
		// depth.
		transform.DOMove(
			PieceManager.GetPoint(CurrentPosition.PieceX, CurrentPosition.PieceY, transform.position.z), 0.5f);
	}

	public void SetCorrect()
	{
		CurrentPosition.PieceX = CorrectPosition.PieceX;
		CurrentPosition.PieceY = CorrectPosition.PieceY;

		transform.DOMove(
			PieceManager.GetPoint(CurrentPosition.PieceX, CurrentPosition.PieceY, transform.position.z), 0.5f);
	}

	/// <summary>
	/// Copies the current cell into the solution, making the present layout correct.
	/// </summary>
	private void SetCorrectValue()
	{
		CorrectPosition.PieceX = CurrentPosition.PieceX;
		CorrectPosition.PieceY = CurrentPosition.PieceY;
	}

	private void SetCurrentValue()
	{
		CurrentPosition.PieceX = InitialPosition.PieceX;
		CurrentPosition.PieceY = InitialPosition.PieceY;
	}

	/// <summary>
	/// Copies the current cell into the initial cell, so resets return here.
	/// </summary>
	private void SetInitialValue()
	{
		InitialPosition.PieceX = CurrentPosition.PieceX;
		InitialPosition.PieceY = CurrentPosition.PieceY;
	}
}
