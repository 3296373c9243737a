/*
 * Init turns the attached 2D collider into a trigger, so it reports overlaps instead of physically
 * blocking bodies.
 */
using UnityEngine;
using Utilities;

[RequireComponent(typeof(PointerEnterHandler))]
[RequireComponent(typeof(UIRaycastHandlerCollider2D))]
[RequireComponent(typeof(PolygonCollider2D))]
public class DropZoneUI : MonoBehaviour
{
    private Collider2D _collider;

    public void Init()
    {
        _collider = GetComponent<Collider2D>();
        _collider.isTrigger = true;
    }
}
