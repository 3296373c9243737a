/*
 * Wraps a UI Slider so the stage can hear drag start and drag end through two Action fields and
 * switch a group of light objects on or off. Dependencies lists other sliders that move along with
 * this one. Init must run before Slider is read.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MG.Opensafe
{
	public class MmgOpensafeSlider : MonoBehaviour, IPointerUpHandler, IPointerDownHandler
	{
		private Slider _slider;

		[SerializeField] private GameObject[] _correctLights = new GameObject[0];

		public Dependency[] Dependencies;

		public Action OnPointerDownAction;
		public Action OnPointerUpAction;
		public Slider Slider => _slider;

		public void Init()
		{
			_slider = GetComponent<Slider>();
		}

		//on slider drag start
		public void OnPointerDown(PointerEventData eventData)
		{
			OnPointerDownAction?.Invoke();
		}

		//on slider drag stop
		public void OnPointerUp(PointerEventData eventData)
		{
			OnPointerUpAction?.Invoke();
		}

		public void SetActiveLightObjects(bool isActive)
		{
			// Null array entries are skipped, so slots left empty in the inspector are harmless.
			if (_correctLights != null)
				for (var i = 0; i < _correctLights.Length; i++)
					if (_correctLights[i] != null)
						_correctLights[i].SetActive(isActive);
		}
		
		/// <summary>
		/// One linked slider, moved by Multiplier times the value change of the slider being
		/// dragged.
		/// </summary>
		[Serializable]
		public class Dependency
		{
			public MmgOpensafeSlider Slider;
			public float Multiplier;
		}
	}
}
