/*
 * Makes a grid point clickable: a pointer press passes the serialized id and the point itself to
 * the stage's ClickPoint.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PointInMg : MonoBehaviour, IPointerDownHandler
{
    /// <summary>
    /// Two-digit id, with the tens digit as row and the ones digit as column.
    /// </summary>
    [SerializeField] private int _id;
    [SerializeField] private CluesresearchStage _cluesresearchStage;
    [SerializeField] private Collider2D _collider;
    
    public void OnPointerDown(PointerEventData eventData)
    {
        _cluesresearchStage.ClickPoint(_id, this);
    }

    /// <summary>
    /// Turning the collider off is what stops presses from reaching OnPointerDown.
    /// </summary>
    public void SetClickable(bool isClickable)
    {
        _collider.enabled = isClickable;
    }
}
