/*
 * Component whose only member is a public static Instance field, not assigned in this class.
 */
using UnityEngine;

namespace Cheater
{
	public class CheaterKeyboardHotkeysController : MonoBehaviour
	{
		public static CheaterKeyboardHotkeysController Instance;
	}
}
