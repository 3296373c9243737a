/*
 * A clickable figure that notifies OnFigureClick listeners with itself and toggles its _addObj
 * marker; ClearSelection hides the marker.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class MmgMainCharactersFigure : MonoBehaviour, IPointerClickHandler
{
    [SerializeField] private GameObject _addObj;
    public event Action<MmgMainCharactersFigure> OnFigureClick;

    public void OnPointerClick(PointerEventData eventData)
    {
        OnFigureClick?.Invoke(this);
        SwitchAdd();
    }

    public void SwitchAdd()
    {
        _addObj.SetActive(!_addObj.activeSelf);
    }

    public void ClearSelection()
    {
        _addObj.SetActive(false);
    }
}
