/*
 * Controls one rotatable puzzle piece: State reads the root's z rotation rounded to whole degrees
 * and writes it as an absolute angle. Rotate tweens to a target clamped to the 0–360 range over
 * half a second, then sets the exact angle and reports it through OnChangeAngle before running the
 * caller's callback.
 */
using UnityEngine;
using System;
using UnityEngine.EventSystems;
using DG.Tweening;

namespace MG.MgCulpritinterrogation
{
	public class ElementController : MonoBehaviour, IPointerClickHandler
	{
		public event Action<ElementController, int> OnChangeAngle;
		public event Action<ElementController> OnSelect;

		[SerializeField] private int _type;
		[SerializeField] private int _rightAngle;
		[SerializeField] private Transform _root;

		private int _startAngle;

		public int Type { get => _type; }
		public int RightAngle { get => _rightAngle; }
		public int StartAngle { get => _startAngle; }
		public int State { get => Mathf.RoundToInt(_root.localEulerAngles.z); set { _root.localRotation = Quaternion.Euler(0f, 0f, value); } }

		public void Init()
		{
			// Records the angle set in the scene as the start angle; the default state is built
			// from it.
			_startAngle = State;
			OnChangeAngle?.Invoke(this, _startAngle);
		}

		public void Rotate(int rotateTo, Action onComplete = null)
		{
			// Clamps the target, so 400 becomes 360 and -30 becomes 0.
			rotateTo = rotateTo > 360 ? 360 : rotateTo;
			rotateTo = rotateTo < 0 ? 0 : rotateTo;
			_root.DOLocalRotate(new Vector3(0f, 0f, rotateTo), 0.5f, RotateMode.Fast).OnComplete(() =>
			{
				// Writing State after the tween keeps the final angle exact, whatever the tween
				// left behind.
				State = rotateTo;
				OnChangeAngle?.Invoke(this, State);
				onComplete?.Invoke();
			});
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			OnSelect?.Invoke(this);
		}
	}
}
