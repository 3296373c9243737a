/*
 * Holds serialized references to the cheat view, FPS counter, input zone drawer and checkpoint
 * list, plus a static Instance field that this class never assigns.
 */
using UnityEngine;

namespace Cheater
{
	public class CheaterController : MonoBehaviour
	{
		public static CheaterController Instance;
		
		[SerializeField] private CheaterView _cheaterView;
		[SerializeField] private float _textInfoUpdatePeriod = 1f;
		
		[SerializeField] private FpsCounter _fpsCounter;
		[SerializeField] private InputZonesDrawer _inputZonesDrawer;
		[SerializeField] private CheckPointsList _checkPointsList;

		private void Start()
		{
			// Destroy is deferred to the end of the frame, then removes the whole GameObject with
			// its children and these references.
			Destroy(gameObject);
		}
	}
}
