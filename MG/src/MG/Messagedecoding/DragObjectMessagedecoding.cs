/*
 * Makes a draggable piece for the message-decoding stage. A pointer press lifts the piece onto the
 * drag layer. On release, CheckBehavior records an assignment through the stage and tweens the
 * piece back under its own parent to the assigned zone's local position. Init must run first,
 * since it stores the stage, the start position and both layers. Input stays locked during that
 * tween, and when it ends the stage refreshes its view slots and checks for a win.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MG.Messagedecoding
{
	public class DragObjectMessagedecoding : DragObjectBase
	{
		public int ViewSlotNumber = -1;
		
		private MmgMessagedecodingStage _mmgMessagedecodingStage;
		[SerializeField] protected AudioClip _startDragSound;
		[SerializeField] private AudioClip _endDragSound;
		private Image[] _images;
		private Collider2D[] _colliders;

		public const float ANIM_TIME = 0.3f;

		private Vector3 _startLocalPosition;

		/// <summary>
		/// Captures the start position and home parent before any drag reparents the piece.
		/// UpdateState falls back to _startLocalPosition when no zone is assigned.
		/// </summary>
		public void Init(MmgMessagedecodingStage mmgMessagedecodingStage)
		{
			_mmgMessagedecodingStage = mmgMessagedecodingStage;
			
			_images = GetComponentsInChildren<Image>(true);
			_colliders = GetComponentsInChildren<Collider2D>(true);

			_startLocalPosition = transform.localPosition;
			_currentLayer = transform.parent;
			_dragLayer = InterfaceController.Instance.Panels.Mg.transform.parent;
		}

		public override void OnPointerDown(PointerEventData eventData)
		{
			StartDrag();
		}

		public void StartDrag()
		{
			if (_startDragSound != null)
				AudioSystem.Instance.PlayEffectSound(_startDragSound);
			BaseDragNDrop.StartDrag(this, 0);
			// The drag layer plus last-sibling order draws the piece above the other UI while it
			// is held.
			transform.SetParent(_dragLayer);
			transform.SetAsLastSibling();
		}

		public override void CheckBehavior()
		{
			if (_endDragSound != null)
				AudioSystem.Instance.PlayEffectSound(_endDragSound);
			DropZoneMessagedecoding dropZone = null;

			// Takes the first intersecting zone that is empty or already holds this piece. Zones
			// held by another piece are skipped, so a drop only on occupied zones leaves dropZone
			// null.
			for (int i = 0; i < _intersections.Count; i++)
			{
				var newDropZone = _intersections[i].GetComponent<DropZoneMessagedecoding>();

				if (newDropZone)
				{
					var dragObject = _mmgMessagedecodingStage.GetDragObjectForDropZone(newDropZone);
					
					if (dragObject != null && dragObject != this)
						continue;
					
					dropZone = newDropZone;
					break;
				}
			}

			// In withNullPositions mode, a drop outside every zone clears the assignment and the piece
			// returns to its start. The other mode only moves it when a free zone was hit.
			if (_mmgMessagedecodingStage.StartPositionMode == MmgMessagedecodingStage.StartPositionModeEnum.withNullPositions)
			{
				_mmgMessagedecodingStage.RemoveDragObjectFromCurrentDropZone(this);
				_mmgMessagedecodingStage.SetDragObjectOnDropZone(this, dropZone);
			}
			else
			{
				if (_mmgMessagedecodingStage.StartPositionMode ==
				    MmgMessagedecodingStage.StartPositionModeEnum.withoutNullPositions && dropZone != null)
				{
					_mmgMessagedecodingStage.RemoveDragObjectFromCurrentDropZone(this);
					_mmgMessagedecodingStage.SetDragObjectOnDropZone(this, dropZone);
				}
			}

			// The piece must be back under _currentLayer before UpdateState runs, because that
			// method computes and tweens local positions.
			LockController.Instance.Lock(this);
			transform.SetParent(_currentLayer);
			UpdateState(
				true,
				() =>
				{
					LockController.Instance.UnLock(this);
					_mmgMessagedecodingStage.UpdateViewSlots();
					_mmgMessagedecodingStage.CheckWinAndOnStageCompleted();
				}
			);
		}

		/// <summary>
		/// The target is the assigned zone, else the start position in withNullPositions mode, else
		/// zero with an error logged. functionEnd runs when the motion ends, or at once when
		/// isWithAnim is false.
		/// </summary>
		public void UpdateState(bool isWithAnim, System.Action functionEnd = null)
		{
			Vector3 newLocalPosition = Vector3.zero;
			var dropZone = _mmgMessagedecodingStage.GetDropZoneForDragObject(this);
			if(dropZone != null)
				newLocalPosition = dropZone.transform.localPosition;
			else if(_mmgMessagedecodingStage.StartPositionMode == MmgMessagedecodingStage.StartPositionModeEnum.withNullPositions)
				newLocalPosition = _startLocalPosition;
			else if (_mmgMessagedecodingStage.StartPositionMode ==
			         MmgMessagedecodingStage.StartPositionModeEnum.withoutNullPositions)
			{
				newLocalPosition = Vector3.zero;
				Debug.LogError("Null position is not available in this StartPositionMode!");
			}
			
			if (isWithAnim)
			{
				if (transform.localPosition != newLocalPosition)
				{
					transform.DOLocalMove(newLocalPosition, ANIM_TIME).onComplete += () =>
					{
						if (functionEnd != null)
							functionEnd();
					};
				}
				else
				{
					// The piece is already at its target, so it shakes by a random offset of up to
					// 5 units per axis: out to +delta, across to -delta, then back. The steps take
					// 0.075 + 0.15 + 0.075 = 0.3 s, equal to ANIM_TIME.
					var delta = new Vector3(Random.Range(-5f, 5f), Random.Range(-5f, 5f));
					transform.DOLocalMove(newLocalPosition + delta, 0.075f).onComplete += () =>
					{
						transform.DOLocalMove(newLocalPosition - delta, 0.15f).onComplete += () =>
						{
							transform.DOLocalMove(newLocalPosition, 0.075f).onComplete += () =>
							{
								if (functionEnd != null)
									functionEnd();
							};
						};
					};
				}
			}
			else
			{
				transform.localPosition = newLocalPosition;
				if (functionEnd != null)
					functionEnd();
			}
		}
	}
}
