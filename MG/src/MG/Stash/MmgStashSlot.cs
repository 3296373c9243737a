/*
 * One slot of the stash puzzle. It holds an item transform, rotates that item by a fixed step from
 * its button, and reports clicks and settled rotations to the stage through events. IsCorrectState
 * compares the held item and its Z angle against the configured target. Selection is shown by
 * fading an overlay image, and any running fade is killed before a new one starts.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MG.Stash
{
	public class MmgStashSlot : MonoBehaviour, IPointerClickHandler
	{
		#region Constants
		private const float TARGET_ROTATION_TOLERANCE = 0.01f;
		#endregion

		#region Editor fields
		[SerializeField] private Transform _targetItem;
		/// <summary>
		/// Target Z angle in degrees; it may be negative, as IsCorrectState accepts its positive
		/// equivalent.
		/// </summary>
		[SerializeField] private float _targetRotation;
		[SerializeField] private Button _rotateBtn;
		/// <summary>
		/// Degrees added around Z on each rotate click.
		/// </summary>
		[SerializeField] private float _deltaRotation;
		[SerializeField] private Image _selectionAdd;
		[SerializeField] private AudioClip _rotateClickSfx;
		#endregion

		#region Private fields
		private Transform _itemInSlot;

		private Tween _selectionAddTween;
		private bool _isSelected;
		#endregion

		#region Events
		public event Action<MmgStashSlot> OnMouseClick;
		public event Action<MmgStashSlot, float> OnUpdateRotation;
		#endregion

		#region Properties
		public Transform TargetItem => _targetItem;

		public float TargetRotation => _targetRotation;

		public Transform ItemInSlot
		{
			get => _itemInSlot;
			set
			{
				_itemInSlot = value;
				// Passing true keeps the item's world position, so the item stays where it was
				// until the stage or a swap animation moves it.
				_itemInSlot.SetParent(transform, true);
				_itemInSlot.localScale = Vector3.one;
				// As first sibling, the item draws behind the slot's other children.
				_itemInSlot.SetAsFirstSibling();
			}
		}

		/// <summary>
		/// Right item and rotation within tolerance; the second test matches a negative target
		/// written as its positive equivalent, e.g. target -90 and z 270 gives 270 - 270, which
		/// passes, while target 90 with z 90 passes the first test.
		/// </summary>
		public bool IsCorrectState =>
			ItemInSlot == _targetItem &&
			(
				Math.Abs(ItemInSlot.transform.localEulerAngles.z - _targetRotation) < TARGET_ROTATION_TOLERANCE ||
				Math.Abs(ItemInSlot.transform.localEulerAngles.z - (360 + _targetRotation)) < TARGET_ROTATION_TOLERANCE
			);
		#endregion

		#region Unity LifeCircle
		private void Awake()
		{
			_rotateBtn.onClick.AddListener(OnRotateBtnClick);
		}
		#endregion

		public void OnRotateBtnClick()
		{
			if (_rotateClickSfx != null)
			{
				StaticInstance<AudioSystem>.Instance.PlayEffectSound(_rotateClickSfx);
			}

			LockController.Instance.Lock(this);

			// Composes the step onto the current rotation, so each click turns the item relative
			// to where it is.
			Quaternion newRotation = ItemInSlot.transform.localRotation * Quaternion.Euler(0, 0, _deltaRotation);
			ItemInSlot.transform
				.DORotateQuaternion(newRotation, 0.25f)
				.OnComplete(() =>
				{
					// The settled Euler Z, taken modulo 360, is what the stage stores as this
					// slot's rotation.
					OnUpdateRotation?.Invoke(this, ItemInSlot.transform.localEulerAngles.z % 360);
					LockController.Instance.UnLock(this);
				});
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			OnMouseClick?.Invoke(this);
		}

		/// <summary>
		/// With animation the overlay fades and toggles its active flag; without animation only its
		/// alpha is set, and the active flag is left as it is.
		/// </summary>
		public void SetSelected(bool isSelected, bool useAnim = true)
		{
			_isSelected = isSelected;

			if (useAnim)
			{
				SetSelectionVisible(_isSelected);
			}
			else
			{
				// Kills a running fade so it cannot overwrite the instant colour.
				if (_selectionAddTween != null && _selectionAddTween.IsActive())
				{
					_selectionAddTween.Kill(false);
					_selectionAddTween = null;
				}

				_selectionAdd.color = isSelected ? Color.white : new Color(1, 1, 1, 0);
			}
		}

		private void SetSelectionVisible(bool isVisible)
		{
			if (_selectionAddTween != null && _selectionAddTween.IsActive())
			{
				_selectionAddTween.Kill(false);
				_selectionAddTween = null;
			}

			_selectionAddTween = _selectionAdd.DOFade(isVisible ? 1 : 0, 0.5f);

			if (isVisible)
			{
				// Activated before the fade-in so it can be seen while fading; it is deactivated
				// only after a fade-out completes.
				_selectionAdd.gameObject.SetActive(true);
			}

			_selectionAddTween.OnComplete(() =>
			{
				if (!isVisible)
				{
					_selectionAdd.gameObject.SetActive(false);
				}
			});
		}
	}
}
