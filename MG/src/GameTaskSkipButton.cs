/*
 * Raises OnSkip when its Image is pressed, and SetInput toggles Image raycasts so presses register
 * only while enabled; Init must run before SetInput.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class GameTaskSkipButton : MonoBehaviour, IPointerDownHandler
{
    public event Action OnSkip;

    private Image _image;

    public void Init()
    {
        _image = GetComponent<Image>();
    }

    public void SetInput(bool state)
    {
        _image.raycastTarget = state;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        OnSkip?.Invoke();
    }
}
