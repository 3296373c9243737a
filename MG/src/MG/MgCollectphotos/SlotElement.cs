/*
 * Handles a clickable photo slot: a click plays a sound and raises SelectElement. The slot's
 * listener then drives the selection highlight through Select and the solved look through
 * SetWinStatus. Init must run before SetWinStatus.
 */
using System;
using DG.Tweening;
using MG.Base;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MG.MgCollectphotos
{
	public class SlotElement : MonoBehaviour, IPointerClickHandler
	{
		[SerializeField]
		private int _id;
		[SerializeField]
		private Image _add = null;
		[SerializeField]
		private Image _winAdd = null;

		[SerializeField]
		private AudioClip _selectSound = null;
		private Image _image;

		public event Action<SlotElement> SelectElement;

		public int ID { get => _id; }

		public void Init()
		{
			_image = GetComponent<Image>();
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			StaticInstance<AudioSystem>.Instance.PlayEffectSound(_selectSound);
			SelectElement?.Invoke(this);
		}

		public void Select(bool state, Action onComplete = null)
		{
			// The highlight fades in or out over 0.3 seconds, and onComplete runs when the fade
			// ends.
			_add.DOFade(state ? 1 : 0, 0.3f).OnComplete(() =>
			{
				onComplete?.Invoke();
			});
		}

		public void SetWinStatus(bool state)
		{
			if (state)
			{
				// A solved slot stops receiving raycasts, so it can no longer be clicked, and its
				// highlight gives way to the win overlay.
				_image.raycastTarget = false;
				_add.DOFade(0, 0.1f);
				_winAdd.DOFade(1, 0.3f);
			}
			else
			{
				_image.raycastTarget = true;
				// The alpha of 0 hides the win overlay at once, with no fade.
				_winAdd.color = new Color(255, 255, 255, 0);
			}
		}
	}
}
