/*
 * Colors an event button by the event's state and highlights it on hover. SetParams must run
 * before SetName: SetName calls SetColor, which reads the color table, and hover reads the toggle.
 * Hovering shows the button at half alpha. While the toggle is off, the same selected state passes
 * back through the chain of previous setters.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Cheater
{
	[RequireComponent(typeof(Image))]
	public class CheaterEventButtonSetter : CheaterButtonSetter, IPointerEnterHandler, IPointerExitHandler
	{
		private string _event;
		private string _location;
		private CheaterTabsEventPage.ColorTable _table;
		private Toggle _singleOption;
		private CheaterEventButtonSetter _previosSetter;

		private Image _image;
		private Color _selectedColor;
		private Color _normalColor;

		public string Event
		{
			get => _event;
			set => _event = value;
		}

		public string Location
		{
			get => _location;
			set => _location = value;
		}

		public override void SetName(string name)
		{
			// Expects "event/location"; e.g. "get_key/hall" gives event "get_key" and location
			// "hall". A name without a slash makes names[1] throw IndexOutOfRangeException.
			var names = name.Split("/");
			_tooltip.text = names[0];
			gameObject.name = names[0];
			_event = names[0];
			_location = names[1];

			// Color is applied only when an Image is found; RequireComponent makes that the usual
			// case.
			if (TryGetComponent(out _image))
				SetColor();
		}

		public void SetColor()
		{
			// A done event gets the done color and its button is hidden. Other events are colored
			// by prefix, and any other prefix gets the enable color.
			if (PlayerInfo.Instance.IsEventDone(_location, _event))
			{
				_image.color = _table.DoneColor;
				gameObject.SetActive(false);
			}
			else if (_event.StartsWith("get_"))
				_image.color = _table.GetColor;
			else if (_event.StartsWith("use_"))
				_image.color = _table.UseColor;
			else if (_event.StartsWith("clk_"))
				_image.color = _table.ClkColor;
			else
				_image.color = _table.EnableColor;
			// These two colors feed SetSelected: hover keeps the same RGB at alpha 0.5, and exit
			// restores the full color.
			_normalColor = _image.color;
			_selectedColor = new Color(_image.color.r, _image.color.g, _image.color.b, 0.5f);
		}
		
		public void OnPointerEnter(PointerEventData eventData)
		{
			SetSelected(true);
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			SetSelected(false);
		}

		public void SetParams(CheaterTabsEventPage.ColorTable table, Toggle singleOption, CheaterEventButtonSetter previosSetter)
		{
			_table = table;
			_singleOption = singleOption;
			_previosSetter = previosSetter;
		}

		public void SetSelected(bool state)
		{
			if (TryGetComponent(out Image image))
			{
				image.color = state ? _selectedColor : _normalColor;
				// With the toggle off, each setter forwards to its own previous setter. The state
				// therefore reaches every earlier button in the chain, stopping at the first one
				// that has no previous setter.
				if (!_singleOption.isOn && _previosSetter != null)
					_previosSetter.SetSelected(state);
			}
		}
	}
}
