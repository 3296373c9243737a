/*
 * One trace on a stage: a press is forwarded to ClickTrace, and the stage toggles the trace's
 * found marker and its collider.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TraceInMg : MonoBehaviour, IPointerDownHandler
{
    [SerializeField] private CluesresearchStage _cluesresearchStage;
    [SerializeField] private Collider2D _collider;
    /// <summary>
    /// Marker shown once the trace has been found.
    /// </summary>
    [SerializeField] private GameObject _addSelected;
    
    public void OnPointerDown(PointerEventData eventData)
    {
        _cluesresearchStage.ClickTrace(this);
    }

    public void SetAddVisible(bool isVisible)
    {
        _addSelected.SetActive(isVisible);
    }

    /// <summary>
    /// Turning the collider off is what blocks presses.
    /// </summary>
    public void SetClickable(bool isClickable)
    {
        _collider.enabled = isClickable;
    }
}
