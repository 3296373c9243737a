/*
 * Finds the GameTile under a world-space point. It converts the point to screen space with the
 * shared camera and then runs a UI graphic raycast there.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Raldator.MergeDice
{
    public struct GameTileRaycast
    {
		public static bool Perform(GraphicRaycaster raycaster, Vector2 position, Vector2 direction, float maxDistance, out GameTile gameTile)
		{
			PointerEventData pointerData = new PointerEventData(EventSystem.current)
			{ 
				position = StaticInstance<CameraController>.Instance.Camera.WorldToScreenPoint(position)
			};

			List<RaycastResult> results = new List<RaycastResult>();

			raycaster.Raycast(pointerData, results);

			// Results are checked in the order the raycaster returns them, and the first one with
			// a GameTile on itself or a parent wins.
			foreach(var result in results)
			{
				gameTile = result.gameObject.GetComponentInParent<GameTile>();

				if (gameTile != null)
				{
					return true;
				}
			}

			gameTile = null;

			return false;
		}
    }
}
