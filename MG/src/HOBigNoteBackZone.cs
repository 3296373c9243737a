/*
 * Acts as the clickable background of a large note: a press closes the note through the assigned
 * HOBigNoteController. Hovering switches the cursor to the finger and leaving switches it back to
 * default.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

public class HOBigNoteBackZone : MonoBehaviour, IPointerDownHandler, IPointerEnterHandler, IPointerExitHandler
{
    public HOBigNoteController HOBigNoteController;

    //кнопка закрытия записки
    public void OnPointerDown(PointerEventData eventData)
    {
        HOBigNoteController.CloseNote(null, false);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        CursorManager.Instance.ShowCursor(CURSORTYPE.FINGER, false);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        CursorManager.Instance.ShowCursor(CURSORTYPE.DEFAULT, false);
    }
}
