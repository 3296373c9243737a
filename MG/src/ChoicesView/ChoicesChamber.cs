/*
 * Each time it is enabled, restores choice elements from saved data. Each element not already
 * showing Chosen or Seen is set Unseen, then set Chosen if the saver holds its key.
 */
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using System.Collections.Generic;
using System.Linq;

namespace ChoicesView
{
	public class ChoicesChamber : SerializedMonoBehaviour
	{
		public List<ChoiceElementView> Elements => _elements;

		[OdinSerialize]
		private List<ChoiceElementView> _elements = new();

		[OdinSerialize]
		private bool _needToImportChoices = false;

		private void OnEnable()
		{
			GetPassedChoices();
		}

		private void GetPassedChoices()
		{
			foreach (var elementView in _elements.Where(elementView => elementView.GetStatus() != ChoiceElementViewBase.ChoiceStatus.Chosen && elementView.GetStatus() != ChoiceElementViewBase.ChoiceStatus.Seen))
			{
				elementView.UpdateState(ChoiceElementViewBase.ChoiceStatus.Unseen);
				// Unseen is applied first so an element with no saved key still shows Unseen and
				// resets its linked choices. A saved key then overrides it with Chosen.
				if (SaverAdapter.HasKey(elementView.ChoiceSaverKey))
				{
					elementView.UpdateState(ChoiceElementViewBase.ChoiceStatus.Chosen);
				}
			}
		}
	}
}
