/*
 * Owns the grid of the sliding picture puzzle: anchor points per column (X) and per row (Y), the
 * line of pieces being dragged, and the snapping. During a drag, SetMovePieces gathers once every
 * piece that shares the pivot's column or row, and adds a highlight under the pivot. MoveColumn or
 * MoveRow then put that line at the clamped pointer coordinate and give it the grid index under
 * the pivot. Every other piece whose index lies between the old and new index is shifted one slot
 * back toward the gap with a tween. SnapSelected tweens the line onto its anchor, locks the board
 * until that tween ends, clears the drag state and has the stage save.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using Utilities;

public class MgVideoPieceManager : MonoBehaviour
{
	[SerializeField] private MgVideoStage _mgVideoStage;

	[Header("Spawn Options")]
	[SerializeField]
	private MgVideoPiece _setPiecePrefab;

	[SerializeField] private Transform _spawnTransform;

	/// <summary>
	/// Grid size used when spawning and drawing gizmos; moves use the anchor lists instead.
	/// </summary>
	[SerializeField] private int _colomnCount;
	[SerializeField] private int _rowCount;
	/// <summary>
	/// Column spacing in world units; MoveColumn also uses it as the width of each column's capture
	/// band.
	/// </summary>
	[SerializeField] private float _sizeXScaler;
	[SerializeField] private float _sizeYScaler;

	[SerializeField]
	private float _pieceMovementSpeed = 0.5f;

	[Header("Board Options")]
	[SerializeField]
	private float _minMoveDelta;

	[SerializeField] private GameObject _rowSelection;
	[SerializeField] private GameObject _columnSelection;

	/// <summary>
	/// Ordered from the spawn point upward, so the index equals PieceY. MoveRow reads the first and
	/// last entries as the minimum and maximum.
	/// </summary>
	[SerializeField] private List<Vector3> _rowPoints;
	/// <summary>
	/// Ordered from the spawn point rightward, so the index equals PieceX; the first and last
	/// entries serve as the minimum and maximum X.
	/// </summary>
	[SerializeField] private List<Vector3> _columnPoints;

	[Header("Sounds")]
	[SerializeField]
	private AudioClip _selectSound;

	[SerializeField] private AudioClip _deselectSound;
	[SerializeField] private AudioClip[] _swapSounds;

	public float MinMoveDelta { get { return _minMoveDelta; } }

	[field: SerializeField] public List<MgVideoPiece> VideoPieces { get; set; } = new();

	/// <summary>
	/// Pieces in the line being dragged; empty between drags.
	/// </summary>
	private List<MgVideoPiece> _setPieces = new();

	private bool _gizmosState;

	private int _pointDifference;

	private GameObject _setSelection;

	private MgVideoPiece _lastPiece;

	/// <summary>
	/// True while a shift tween runs; it keeps overlapping shifts from starting extra swap sounds.
	/// </summary>
	private bool _isSwapPlaying;

	public MgVideoSelectionStates SelectionState { get; set; }

	public bool BoardLocked { get; set; }

	public AudioClip SelectSound
	{
		get { return _selectSound; }
		set { _selectSound = value; }
	}

	public AudioClip DeselectSound
	{
		get { return _deselectSound; }
		set { _deselectSound = value; }
	}

	public void Init()
	{
		foreach (var mgVideoPiece in VideoPieces)
		{
			mgVideoPiece.PieceManager = this;
			mgVideoPiece.MainCamera = CameraController.Instance.Camera;
		}
	}

	public void SetMovePieces(MgVideoPiece pivotPiece, bool isRow)
	{
		// Runs once per drag; EndSnap clears the set for the next one.
		if (_setPieces.Count != 0) return;

		var setAxis = 0.0f;
		
		foreach (var videoPiece in VideoPieces)
		{
			if (!isRow)
			{
				if (videoPiece.CurrentPosition.PieceX == pivotPiece.CurrentPosition.PieceX)
				{
					_setPieces.Add(videoPiece);

					// Summed so the highlight can sit at the line's centre; pieces at y 0, 100 and
					// 200 give 100.
					setAxis += videoPiece.transform.position.y;
				}
			}

			if (isRow)
			{
				if (videoPiece.CurrentPosition.PieceY == pivotPiece.CurrentPosition.PieceY)
				{
					_setPieces.Add(videoPiece);

					setAxis += videoPiece.transform.position.x;
				}
			}
		}

		// The pivot always matches its own index, so the count is at least one when the pivot is
		// in VideoPieces.
		setAxis /= _setPieces.Count;

		if (isRow)
		{
			// Parented to the pivot so the highlight follows the dragged line.
			_setSelection = Instantiate(_rowSelection,
				new Vector3(setAxis, pivotPiece.transform.position.y, pivotPiece.transform.position.z),
				Quaternion.identity, pivotPiece.transform);
		}
		else
		{
			_setSelection = Instantiate(_columnSelection,
				new Vector3(pivotPiece.transform.position.x, setAxis, pivotPiece.transform.position.z), Quaternion.identity,
				pivotPiece.transform);
		}
	}

	public void MoveColumn(MgVideoPiece pivotPiece, Vector3 mousePosition)
	{
		var setPoint = -1;

		var pivotX = pivotPiece.transform.position.x;

		for (var i = 0; i < _columnPoints.Count; i++)
		{
			var point = _columnPoints[i];

			// Finds the column whose band of width _sizeXScaler, centred on its anchor, holds the
			// pivot's x from before this frame's move. With anchors 0, 100, 200 and spacing 100, x
			// 140 falls in [50,150), so the index is 1.
			if (pivotX >= point.x - _sizeXScaler / 2.0f && pivotX < point.x + _sizeXScaler / 2.0f)
			{
				setPoint = i;

				break;
			}
		}

		var newX = mousePosition.x;

		var minX = _columnPoints[0].x;
		var maxX = _columnPoints[_columnPoints.Count - 1].x;

		// A pivot outside every band is taken as the first column if it lies left of it, otherwise
		// as the last.
		if (setPoint == -1) setPoint = pivotX < minX ? 0 : _columnPoints.Count - 1;

		// Clamps the line between the first and last anchors.
		if (newX < minX) newX = minX;
		else if (newX > maxX) newX = maxX;

		// Read before the loop below, because the pivot is in _setPieces and its PieceX is
		// overwritten there.
		var originalPoint = pivotPiece.CurrentPosition.PieceX;

		foreach (var setPiece in _setPieces)
		{
			setPiece.transform.position = new Vector3(newX, setPiece.transform.position.y,
				setPiece.transform.position.z);

			// Draws the dragged line above the others until the snap restores order 4.
			setPiece.PieceImage.sortingOrder = 10;

			setPiece.CurrentPosition.PieceX = setPoint;
		}

		foreach (var piece in VideoPieces)
		{
			if (_setPieces.Contains(piece)) continue;

			// Any other piece whose index lies between the old and new index moves one slot toward
			// the old index. For example, moving 1 to 2 sends the piece at 2 to 1. When the index
			// is unchanged, only pieces in the dragged column match, and they are skipped.
			if (IsBetween(piece.CurrentPosition.PieceX, originalPoint, setPoint))
			{
				var difference = setPoint > originalPoint ? -1 : 1;

				MoveColumnPiece(piece, difference);
			}
		}
	}

	private void MoveColumnPiece(MgVideoPiece piece, int increment)
	{
		if (!_isSwapPlaying && _swapSounds.Length > 0)
			StaticInstance<AudioSystem>.Instance.PlayEffectSound(_swapSounds.GetRandomElement());

		_lastPiece = piece;
		piece.CurrentPosition.PieceX += increment;
		// Stops any earlier tween on the piece, so the newest target wins.
		piece.transform.DOKill();

		var targetPosition = new Vector3(_columnPoints[piece.CurrentPosition.PieceX].x, piece.transform.position.y,
			piece.transform.position.z);
		_isSwapPlaying = true;

		// Releases the sound gate only when this tween finishes.
		piece.transform.DOMove(targetPosition, _pieceMovementSpeed).OnComplete(() =>
		{
			_isSwapPlaying = false;
		});
		_pointDifference = -increment;
	}

	public void MoveRow(MgVideoPiece pivotPiece, Vector3 mousePosition)
	{
		var setPoint = -1;

		// Same steps as MoveColumn, mirrored onto Y with the row anchors and _sizeYScaler.
		var pivotY = pivotPiece.transform.position.y;

		for (var i = 0; i < _rowPoints.Count; i++)
		{
			var point = _rowPoints[i];

			if (pivotY >= point.y - _sizeYScaler / 2.0f && pivotY < point.y + _sizeYScaler / 2.0f)
			{
				setPoint = i;

				break;
			}
		}

		var newY = mousePosition.y;

		var minY = _rowPoints[0].y;
		var maxY = _rowPoints[_rowPoints.Count - 1].y;

		if (setPoint == -1) setPoint = pivotY < minY ? 0 : _rowPoints.Count - 1;

		if (newY < minY) newY = minY;
		else if (newY > maxY) newY = maxY;

		var originalPoint = pivotPiece.CurrentPosition.PieceY;

		foreach (var setPiece in _setPieces)
		{
			setPiece.transform.position = new Vector3(setPiece.transform.position.x, newY,
				setPiece.transform.position.z);

			setPiece.PieceImage.sortingOrder = 10;

			setPiece.CurrentPosition.PieceY = setPoint;
		}

		foreach (var piece in VideoPieces)
		{
			if (_setPieces.Contains(piece)) continue;

			if (IsBetween(piece.CurrentPosition.PieceY, originalPoint, setPoint))
			{
				var difference = setPoint > originalPoint ? -1 : 1;

				MoveRowPiece(piece, difference);
			}
		}
	}

	private void MoveRowPiece(MgVideoPiece piece, int increment)
	{
		if (!_isSwapPlaying && _swapSounds.Length > 0)
			StaticInstance<AudioSystem>.Instance.PlayEffectSound(_swapSounds.GetRandomElement());
		
		_lastPiece = piece;
		piece.CurrentPosition.PieceY += increment;
		piece.transform.DOKill();

		var targetPosition = new Vector3(piece.transform.position.x, _rowPoints[piece.CurrentPosition.PieceY].y,
			piece.transform.position.z);
		_isSwapPlaying = true;

		piece.transform.DOMove(targetPosition, _pieceMovementSpeed).OnComplete(() =>
		{
			_isSwapPlaying = false;
		});
		_pointDifference = -increment;
	}

	private static bool IsBetween(int testValue, int bound1, int bound2)
	{
		// Inclusive at both ends and independent of bound order, so IsBetween(3, 5, 2) is true.
		if (bound1 > bound2) return testValue >= bound2 && testValue <= bound1;

		return testValue >= bound1 && testValue <= bound2;
	}

	public void SnapSelected()
	{
		var setPosition = Vector3.zero;

		foreach (var setPiece in _setPieces)
		{
			// With no selection state, _setPieces is empty, because SetMovePieces only runs once a
			// state is chosen, so the loop does nothing.
			if (SelectionState == MgVideoSelectionStates.Column)
			{
				setPosition = new Vector3(_columnPoints[setPiece.CurrentPosition.PieceX].x,
					setPiece.transform.position.y, setPiece.transform.position.z);
			}

			if (SelectionState == MgVideoSelectionStates.Row)
			{
				setPosition = new Vector3(setPiece.transform.position.x, _rowPoints[setPiece.CurrentPosition.PieceY].y,
					setPiece.transform.position.z);
			}

			// Blocks new presses. Each tween's completion resets every piece's sorting order and
			// clears the lock.
			BoardLocked = true;

			setPiece.transform.DOMove(setPosition, 0.5f).OnComplete(() =>
			{
				foreach (var videoPiece in VideoPieces)
				{
					videoPiece.PieceImage.sortingOrder = 4;
				}

				BoardLocked = false;
			});
		}

		// Clears the drag state at once, not after the tweens; the tweens already hold their
		// targets.
		EndSnap();

		// Saves after every release, whether or not the line moved.
		_mgVideoStage.SaveState();
	}

	public Vector3 GetPoint(int x, int y, float z)
	{
		// x indexes the column anchors and y the row anchors; both must be in range.
		return new Vector3(_columnPoints[x].x, _rowPoints[y].y, z);
	}

	private void EndSnap()
	{
		_pointDifference = 0;
		_lastPiece       = null;

		Destroy(_setSelection);

		_setSelection = null;
		SelectionState = MgVideoSelectionStates.None;

		_setPieces.Clear();
	}

	private void SpawnPieces()
	{
		var indexer = 1;

		// Clears old children, anchors and pieces first, so a rerun replaces the grid instead of
		// adding to it.
		DestroyPieces();

		for (int y = 0; y < _rowCount; y++)
		{
			for (var x = 0; x < _colomnCount; x++)
			{
				var mgVideoPiece = Instantiate(_setPiecePrefab, transform);

				// Piece (x, y) goes to the spawn point plus (x*_sizeXScaler, y*_sizeYScaler); with
				// both sizes at 100, (2, 1) lands at +200, +100.
				mgVideoPiece.transform.position =
					_spawnTransform.position + new Vector3((x * _sizeXScaler), y * _sizeYScaler, 0);

				mgVideoPiece.CurrentPosition.PieceX = x;
				mgVideoPiece.CurrentPosition.PieceY = y;

				mgVideoPiece.InitialPosition.PieceX = x;
				mgVideoPiece.InitialPosition.PieceY = y;

				VideoPieces.Add(mgVideoPiece);
				indexer++;
			}
		}

		// Anchors use the same formulas as piece placement, so grid indices line up with anchor
		// indices.
		for (int i = 0; i < _rowCount; i++)
		{
			var point = _spawnTransform.position + new Vector3(0, i * _sizeYScaler, 0);

			_rowPoints.Add(point);
		}

		for (int i = 0; i < _colomnCount; i++)
		{
			var point = _spawnTransform.position + new Vector3(i * _sizeXScaler, 0, 0);

			_columnPoints.Add(point);
		}
	}

	private void DestroyPieces()
	{
		transform.DestroyChildren();

		_rowPoints.Clear();
		_columnPoints.Clear();
		VideoPieces.Clear();
	}

	private void ShowGizmos() { _gizmosState = !_gizmosState; }

	private void OnDrawGizmos()
	{
		// Drawing is toggled by ShowGizmos: row anchors appear green and column anchors red, as
		// spheres of radius 20.
		if (!_gizmosState) return;

		for (var i = 0; i < _rowCount; i++)
		{
			var point = _spawnTransform.position + new Vector3(0, i * _sizeYScaler, 0);

			Gizmos.color = Color.green;
			Gizmos.DrawSphere(point, 20.0f);
		}

		for (var i = 0; i < _colomnCount; i++)
		{
			var point = _spawnTransform.position + new Vector3(i * _sizeXScaler, 0, 0);

			Gizmos.color = Color.red;
			Gizmos.DrawSphere(point, 20.0f);
		}
	}
}
