/*
 * Tells single clicks from double clicks on this canvas. A first click starts a 0.3-second wait,
 * and a second click inside that wait raises the double-click event and resets the count. A wait
 * that ends with the count still at one raises the single-click event.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CameraWICanvas : PointerEventsHandler
{
    private const float _interval = 0.3f;
    private int _tap;

    public event System.Action OnSingleClick;
    public event System.Action OnDoubleClick;


    public override void OnPointerClick(PointerEventData eventData)
    {
        base.OnPointerEnter(eventData);
        _tap++;
        if (_tap == 1)
        {
            StartCoroutine(DoubleTapInterval());
        }
        else if (_tap > 1)
        {
            _tap = 0;
            OnDoubleClick?.Invoke();
        }
    }
    
    private System.Collections.IEnumerator DoubleTapInterval()
    {
        yield return new WaitForSeconds(_interval);
        if (_tap == 1)
        {
            _tap = 0;
            OnSingleClick?.Invoke();
        }
    }
}
