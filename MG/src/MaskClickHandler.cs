/*
 * Forwards presses on a mask overlay to the object it points at. Init copies that object's cursor
 * settings and, unless _doNotCalculatePosition is set, moves the mask onto it.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MaskClickHandler : MonoBehaviour, IPointerDownHandler
{
    private GameObject _pointTo;
    private Action _acceptAction;
    public bool _doNotCalculatePosition;
    private PointerEnterHandler _pointerHendler;

    public void Init(GameObject pointTo, Action acceptAction = null)
    {
        _pointTo = pointTo;
        _acceptAction = acceptAction;
        _pointerHendler = GetComponent<PointerEnterHandler>();
        PointerEnterHandler pointToPointerHandler = _pointTo.GetComponent<PointerEnterHandler>();
        // Cursor settings are copied only when both objects have a PointerEnterHandler.
        if (_pointerHendler && pointToPointerHandler)
        {
            _pointerHendler.CursorType = pointToPointerHandler.CursorType;
            _pointerHendler.FocusObject = pointToPointerHandler.FocusObject;
        }
        if (!_doNotCalculatePosition && _pointTo)
        {
            gameObject.transform.position = _pointTo.transform.position;
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (_acceptAction != null)
        {
            _acceptAction.Invoke();
        }

        // A press first runs the accept action, then reaches the target's pointer-down handler and
        // button click, except when the target is named skip.
        if (_pointTo && _pointTo.name != "skip")
        {
            _pointTo.GetComponent<IPointerDownHandler>()?.OnPointerDown(eventData);
            _pointTo.GetComponent<Button>()?.onClick.Invoke();
        }
    }
}
