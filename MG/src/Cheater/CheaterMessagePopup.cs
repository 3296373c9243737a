/*
 * Holds inspector references to a popup's text field and close button, with no behaviour.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Cheater
{
	public class CheaterMessagePopup : MonoBehaviour
	{
		[SerializeField] private TMP_Text text;
		[SerializeField] private Button closeButton;
	}
}
