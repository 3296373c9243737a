/*
 * Forwards pointer down and pointer up on the slider's object to two public delegates, and exposes
 * the slider, its canvas group and the configured default and win values. RequireComponent puts a
 * Slider on the object, while the exposed _slider is a separately serialized reference.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Interacitve.MoveSliders
{
	[RequireComponent(typeof(Slider))]
	public class InteractiveMoveSlidersSlider : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
	{
		[SerializeField]
		private Slider _slider = default;
		[SerializeField]
		private CanvasGroup _sliderCanvasGroup = default;
		[SerializeField]
		private float _defaultValue = default,
				   _winValue = 1f;

		public Slider Slider { get { return _slider; } }
		public CanvasGroup SliderCanvasGroup { get { return _sliderCanvasGroup; } }
		public float DefaultValue { get { return _defaultValue; } }
		public float WinValue { get { return _winValue; } }

		/// <summary>
		/// These are public delegate fields, so subscribers attach with +=. Each is invoked only
		/// when it is non-null.
		/// </summary>
		public Action OnPointerDownAction, OnPointerUpAction;

		public void OnPointerDown(PointerEventData eventData)
		{
			OnPointerDownAction?.Invoke();
		}

		public void OnPointerUp(PointerEventData eventData)
		{
			OnPointerUpAction?.Invoke();
		}


	}
}
