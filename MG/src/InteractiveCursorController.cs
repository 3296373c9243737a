/*
 * Shows the sprite for a step index on one Image and resizes the Image to that sprite's native
 * size. An index at or past the list count logs a warning and leaves the previous sprite in place.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class InteractiveCursorController : MonoBehaviour
{
    [SerializeField] private List<Sprite> _cursoreOrder;
    [SerializeField] private Image _image;

    public void SetCursor(int index)
    {
        if (index < _cursoreOrder.Count)
        {
            _image.sprite = _cursoreOrder[index];
            _image.SetNativeSize();
        }
        else
        {
            Debug.LogWarning("Index " + index + " out of range. Check corsore list.");
        }
    }

}
