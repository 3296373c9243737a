/*
 * Handles one clickable element with a marker image: clicking raises OnClick and then fades the
 * marker out, and State reports whether the marker's alpha is exactly 1.
 */
using UnityEngine;
using System;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;

namespace MG.MgCulpritinterrogationState2
{
	public class ElementControllerState2 : MonoBehaviour, IPointerClickHandler
	{
		public event Action<ElementControllerState2> OnClick;
		[SerializeField] private Image _add;

		public bool State { get => _add.color.a == 1; set { _add.color = value ? Color.white : new Color(255, 255, 255, 0); } }

		public void Init()
		{
			
		}

		public void ShowAdd(bool state)
		{
			_add.DOFade(state ? 1f : 0f, 0.3f);
			// State is set at once, so it reflects the requested visibility before the fade ends.
			State = state;
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			OnClick?.Invoke(this);
			ShowAdd(false);
		}
	}
}
