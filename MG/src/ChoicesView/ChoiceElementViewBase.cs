/*
 * Shows a choice's status by activating exactly one of three child objects: chosen, seen or
 * unseen. GetStatus reads back which one is active, checking chosen, then unseen, then seen. It
 * reports Unseen when none is active, as after OnDisable hides all three. ChoiceSaverKey names the
 * saved entry that marks the choice as taken.
 */
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

namespace ChoicesView
{
	public class ChoiceElementViewBase : SerializedMonoBehaviour
	{
		public enum ChoiceStatus
		{
			Chosen,
			Seen,
			Unseen,
		}

		[SerializeField]
		private GameObject _Chosen;

		[SerializeField]
		private GameObject _Seen;

		[SerializeField]
		private GameObject _Unseen;

		public TMP_Text Text;
		[field: SerializeField]
		public string ChoiceSaverKey { get; set; }

		/// <summary>
		/// The base version only sets the status; subclasses override it to also update linked
		/// choices.
		/// </summary>
		public virtual void UpdateState(ChoiceStatus status)
		{
			SetStatus(status);
		}


		public virtual void SetStatus(ChoiceStatus status)
		{
			switch (status)
			{
				case ChoiceStatus.Chosen:
					_Chosen.SetActive(true);
					_Seen.SetActive(false);
					_Unseen.SetActive(false);
					break;
				case ChoiceStatus.Seen:
					_Seen.SetActive(true);
					_Chosen.SetActive(false);
					_Unseen.SetActive(false);
					break;
				case ChoiceStatus.Unseen:
					_Unseen.SetActive(true);
					_Seen.SetActive(false);
					_Chosen.SetActive(false);
					break;
				default:
					break;
			}
		}

		public virtual ChoiceStatus GetStatus()
		{
			if (_Chosen.activeSelf)
				return ChoiceStatus.Chosen;
			else if (_Unseen.activeSelf)
				return ChoiceStatus.Unseen;
			else if (_Seen.activeSelf)
				return ChoiceStatus.Seen;
			else
				return ChoiceStatus.Unseen;
		}

		/// <summary>
		/// With all three hidden, a re-enabled element reads Unseen until it is set again.
		/// ChoicesChamber then treats it as not yet decided.
		/// </summary>
		private void OnDisable()
		{
			_Chosen.SetActive(false);
			_Seen.SetActive(false);
			_Unseen.SetActive(false);
		}
	}
}
