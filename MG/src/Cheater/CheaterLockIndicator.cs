/*
 * Holds an Image and two serialized colors, red for locked and green for unlocked by default.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Cheater
{
	public class CheaterLockIndicator : MonoBehaviour
	{
		[SerializeField] private Image _image;
		[SerializeField] private Color _lockedColor = Color.red;
		[SerializeField] private Color _unlockedColor = Color.green;
	}
}
