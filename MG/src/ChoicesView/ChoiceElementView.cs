/*
 * Shows one choice and pushes its status to linked choices. UpdateState sets this element first.
 * Seen then marks lower choices Unseen and stops. Chosen marks parallel choices Seen, while Unseen
 * or any other status resets them to Unseen. In those cases upper and lower choices then get the
 * same status. Neighbours receive SetStatus, not UpdateState, so the spread goes one level only,
 * except that a Seen neighbour of this type resets its own lower choices.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ChoicesView
{
	public class ChoiceElementView : ChoiceElementViewBase, IPointerDownHandler
	{
		[SerializeField]
		private List<ChoiceElementViewBase> _ParallelChoicesToSelect = new List<ChoiceElementViewBase>();

		[SerializeField]
		private List<ChoiceElementViewBase> _UpperChoicesToUpdate;

		[SerializeField]
		private List<ChoiceElementViewBase> _LowerChoicesToUpdate;

		public override void UpdateState(ChoiceStatus status)
		{
			base.UpdateState(status);
			switch (status)
			{
				// The base UpdateState already called the overridden SetStatus, which reset the
				// lower choices for Seen, so this call repeats that step.
				case ChoiceStatus.Seen:
					UpdateLowerChoice(ChoiceStatus.Unseen);
					return;
				case ChoiceStatus.Chosen:
					UpdateParallelChoices(ChoiceStatus.Seen);
					break;
				case ChoiceStatus.Unseen:
					UpdateParallelChoices(ChoiceStatus.Unseen);
					break;
				default:
					UpdateParallelChoices(ChoiceStatus.Unseen);
					break;
			}

			UpdateUpperChoice(status);
			UpdateLowerChoice(status);
		}

		private void UpdateParallelChoices(ChoiceStatus status)
		{
			foreach (var item in _ParallelChoicesToSelect)
			{
				item.SetStatus(status);
			}
		}

		/// <summary>
		/// Any Seen status, whether set directly or by a linked choice, also makes this element's
		/// lower choices Unseen.
		/// </summary>
		public override void SetStatus(ChoiceStatus status)
		{
			base.SetStatus(status);
			if (status == ChoiceStatus.Seen)
			{
				foreach (var item in _LowerChoicesToUpdate)
				{
					item.SetStatus(ChoiceStatus.Unseen);
				}
			}
		}

		private void UpdateUpperChoice(ChoiceStatus status)
		{
			foreach (var item in _UpperChoicesToUpdate)
			{
				item.SetStatus(status);
			}
		}

		private void UpdateLowerChoice(ChoiceStatus status)
		{
			foreach (var item in _LowerChoicesToUpdate)
			{
				item.SetStatus(status);
			}
		}

		public void OnPointerDown(PointerEventData eventData)
		{
		}
	}
}
