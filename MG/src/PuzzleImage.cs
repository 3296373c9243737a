/*
 * A UI image puzzle piece that accepts clicks only inside its collider and comes to the front
 * while dragged.
 */
using UnityEngine;
using UnityEngine.UI;

public class PuzzleImage : APuzzleBase, ICanvasRaycastFilter
{
	protected Image _selfImage;

	public override void Init()
	{
		base.Init();

		_selfImage = GetComponent<Image>();
	}

	public override void SetClickable(bool isClickable)
	{
		base.SetClickable(isClickable);

		_selfImage.raycastTarget = isClickable;
	}

	protected override void BeginDrag()
	{
		// Becoming the last sibling makes it draw above the other pieces under the same parent.
		transform.SetAsLastSibling();
		base.BeginDrag();
	}

	public bool IsRaycastLocationValid(Vector2 screenPos, Camera eventCamera)
	{
		var worldPos = new Vector3();

		// Maps the screen point onto the rect's plane. A hit needs both that mapping and the
		// collider, from the base, to contain the point.
		var useRect = RectTransformUtility.ScreenPointToWorldPointInRectangle(transform as RectTransform, screenPos,
			eventCamera,
			out worldPos);

		if (useRect)
			useRect = _selfCollider.OverlapPoint(worldPos);

		return useRect;
	}
}
