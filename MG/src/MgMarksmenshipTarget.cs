/*
 * A clickable target that passes itself to OnMouseClick listeners on every click and carries an
 * inspector flag saying whether it is correct. Its image's raycast flag can be switched on and off
 * from outside.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class MgMarksmenshipTarget : PointerEventsHandler
{
    public Action<MgMarksmenshipTarget> OnMouseClick;

    public bool IsCorrect => _isCorrect;
    [SerializeField] private bool _isCorrect;
    public MgMarksmenshipTarget[] GetChildTargets => _childTargets;

    [SerializeField] private MgMarksmenshipTarget[] _childTargets;
    [SerializeField] private Image _image;


    public void SetRayCastTargetState(bool state)
    {
        _image.raycastTarget = state;
    }

    public override void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
    {
        OnMouseClick?.Invoke(this);
    }
}
