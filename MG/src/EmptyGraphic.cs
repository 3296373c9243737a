/*
 * A UI Graphic that clears its mesh, so it draws nothing while still being a Graphic that raycasts
 * can hit.
 */
using UnityEngine.UI;
using UnityEngine;

[RequireComponent(typeof(CanvasRenderer))]
public class EmptyGraphic : Graphic
{
    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();
    }
}
