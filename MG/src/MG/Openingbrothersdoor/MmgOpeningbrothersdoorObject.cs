/*
 * Clickable UI piece that passes each pointer click to its stage with itself as argument, and lets
 * the stage toggle whether its CanvasGroup blocks raycasts. Init must run before either, to set
 * the id, the stage and the CanvasGroup.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace MG.Openingbrothersdoor
{
	[RequireComponent(typeof(CanvasGroup))]
	public class MmgOpeningbrothersdoorObject : MonoBehaviour, IPointerClickHandler
	{
		private MmgOpeningbrothersdoorStage _mgManager;
		private int _id;
		private CanvasGroup _canvasGroup;

		public int Id => _id;

		public void Init(int id, MmgOpeningbrothersdoorStage mgManager)
		{
			_id = id;
			_mgManager = mgManager;
			_canvasGroup = GetComponent<CanvasGroup>();
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			_mgManager.OnObjectClick(this);
		}

		public void SetRaycast(bool newValue)
		{
			_canvasGroup.blocksRaycasts = newValue;
		}
	}
}
