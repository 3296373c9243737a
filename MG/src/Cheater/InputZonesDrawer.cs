/*
 * Settings for drawing input zones as lines: a container, a LineRenderer prefab, and one color per
 * zone kind, with red for unspecified. It also sets a capacity and a maximum size for the lines,
 * and an update period in seconds.
 */
using UnityEngine;
using UnityEngine.Pool;

namespace Cheater
{
	public class InputZonesDrawer : MonoBehaviour
	{
		[SerializeField] private Transform container;
		[SerializeField] private LineRenderer lineRendererPrefab;

		[SerializeField] private Color zoomColor = Color.cyan;
		[SerializeField] private Color collectableColor = Color.green;
		[SerializeField] private Color dragAndDropColor = Color.yellow;
		[SerializeField] private Color spriteFoundClickColor = Color.magenta;
		/// <summary>
		/// The small and big note colors share the same orange default but can be set separately in
		/// the inspector.
		/// </summary>
		[SerializeField] private Color hoSmallNoteColor = new Color(1, 0.55f, 0);
		[SerializeField] private Color hoBigNoteColor = new Color(1, 0.55f, 0);
		[SerializeField] private Color draggableObjectColor = new Color(0.988f, 0.737f, 0.722f);
		[SerializeField] private Color unspecifiedColor = Color.red;

		[SerializeField] private int defaultCapacity = 10;
		[SerializeField] private int maxSize = 500;
		[SerializeField] private float _updateTime = 0.1f;
	}
}
