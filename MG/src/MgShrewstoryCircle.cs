/*
 * Lets the player turn a circle about its forward axis by dragging the pointer around it, and
 * turns each linked circle by the same angle, or by its negation. A press starts a coroutine that
 * records the start rotation and start pointer angle for this circle and its connected circles.
 * Each frame until release, it applies the angle swept since the press on top of those start
 * rotations. On release the coroutine asks the stage to save every circle's rotation. IsLocked
 * blocks new drags, and SetStage must be assigned before the first drag ends.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Utilities;

// ReSharper disable once CheckNamespace

public class MgShrewstoryCircle : MonoBehaviour, IPointerDownHandler
{
	[SerializeField] private MgShrewstoryCircle[] _connectedCircles;

	/// <summary>
	/// Target local Z angle in degrees; IsCorrect passes when the quaternion angle to it is below
	/// _epsilonDifference degrees.
	/// </summary>
	[SerializeField] private float _correctZ;
	[SerializeField] private float _epsilonDifference;
	/// <summary>
	/// When set, connected circles turn the opposite way to this one.
	/// </summary>
	[SerializeField] private bool _isInverted;

	private Camera _mainCamera;

	private Vector3 _cameraScreenPosition;

	private Quaternion _originalRotation;

	private float _startAngle;

	public bool IsLocked { get; set; }

	public MgShrewstoryStage SetStage { get; set; }

	private void Awake()
	{
		// CameraController must already have its instance when this circle awakes.
		_mainCamera = CameraController.Instance.Camera;
		_originalRotation = transform.rotation;
	}

	/// <summary>
	/// Takes the circle's current local Z angle as its solution.
	/// </summary>
	public void SetCorrect() { _correctZ = transform.localRotation.eulerAngles.z; }

	public void OnPointerDown(PointerEventData eventData)
	{
		if (IsLocked) return;

		StartCoroutine(RotateObject());
	}

	private void InitializeRotation()
	{
		_originalRotation = transform.rotation;

		var screenPosition = _mainCamera.WorldToScreenPoint(transform.position);

		var currentPosition = (Vector3) Helpers.GetPointerPosition() - screenPosition;

		// Angle of the pointer around the circle's screen centre; a pointer straight above the
		// centre gives 90 degrees.
		_startAngle = Mathf.Atan2(currentPosition.y, currentPosition.x) * Mathf.Rad2Deg;
	}

	private IEnumerator RotateObject()
	{
		InitializeRotation();

		// Connected circles also capture their rotation at this moment, so they turn from where
		// they are rather than from where they were at Awake.
		foreach (var circle in _connectedCircles) circle.InitializeRotation();

		while (Pointer.current.press.isPressed)
		{
			var screenPosition = _mainCamera.WorldToScreenPoint(transform.position);
			var currentPosition = (Vector3) Helpers.GetPointerPosition() - screenPosition;

			var currentAngle = Mathf.Atan2(currentPosition.y, currentPosition.x) * Mathf.Rad2Deg;
			// Swept angle since the press; a start of 90 and a current of 60 gives a turn of -30
			// degrees.
			var rotation = Quaternion.AngleAxis(currentAngle - _startAngle, transform.forward);

			rotation.y = 0.0f;
			// Keeps only the Z turn; eulerAngles.z comes back in 0..360, so -30 is read as 330,
			// which is the same turn.
			rotation.eulerAngles = new Vector3(0.0f, 0.0f, rotation.eulerAngles.z);

			// Composed with the start rotation, so the circle turns by the swept amount instead of
			// jumping to the absolute pointer angle.
			transform.rotation = _originalRotation * rotation;

			foreach (var circle in _connectedCircles)
			{
				circle.transform.rotation = circle._originalRotation *
				                            Quaternion.Euler(new Vector3(0.0f, 0.0f,
					                            _isInverted ? -rotation.eulerAngles.z : rotation.eulerAngles.z));
			}

			yield return null;
		}

		// Runs only after release, so the stage sees each finished turn once.
		SetStage.SaveCirclesState();

		yield return null;
	}

	public bool IsCorrect()
	{
		return Quaternion.Angle(transform.localRotation, Quaternion.Euler(new Vector3(0.0f, 0.0f, _correctZ))) <
		       _epsilonDifference;
	}

	public Tween MoveToCorrect()
	{
		// One-second tween to the target Z, keeping the current world X and Y angles.
		return
			transform.DOLocalRotate(
				new Vector3(transform.rotation.eulerAngles.x, transform.rotation.eulerAngles.y, _correctZ), 1.0f,
				RotateMode.Fast);
	}

	public Tween ResetToInitial()
	{
		// Returns to the rotation recorded at Awake or at the latest drag start that involved this
		// circle.
		return transform.DOLocalRotate(_originalRotation.eulerAngles, 1.0f, RotateMode.Fast);
	}
}
