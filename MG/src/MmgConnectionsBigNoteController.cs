/*
 * Extends the enlarged note view for the connections puzzle. When opened, it shows either a choose
 * button or a remove button. Both buttons forward to the paired small note, which updates the
 * stage, and then close the note. Choosing is hidden when the stage reports no space left. Pointer
 * down does nothing here, and pointer enter only shows the default cursor.
 */
using MG.Connections;
using Notes;
using UnityEngine;
using UnityEngine.EventSystems;

public class MmgConnectionsBigNoteController : BigUniversalNoteController
{
    [SerializeField] private GameObject _removeButton;
    [SerializeField] private GameObject _chooseButton;

    private AudioClip _chooseButtonSound;
    public AudioClip ChooseButtonSound { get => _chooseButtonSound; set => _chooseButtonSound = value; }

    public void ActivateChooseButton(bool isChooseButton, MmgConnectionsStage mmgManager)
    {
        _removeButton.SetActive(!isChooseButton);
        // The remove button stays hidden in this case too, so the note offers neither action.
        if (isChooseButton && !mmgManager.IsEnoughSpaceLeft())
            _chooseButton.SetActive(false);
        else
            _chooseButton.SetActive(isChooseButton);
    }

    public override void OnPointerDown(PointerEventData eventData)
    {

    }
    
    public override void OnPointerEnter(PointerEventData eventData)
    {
        CursorManager.Instance.ShowCursor(CURSORTYPE.DEFAULT, false);
    }

    public void ChooseNote()
    {
        (_smallNote as MmgConnectionsSmallNoteController).SetInquiryCoordinates();
        StaticInstance<AudioSystem>.Instance.PlayEffectSound(_chooseButtonSound, false, 1, 1);
        CloseNote();
    }

    public void RemoveNote()
    {
        (_smallNote as MmgConnectionsSmallNoteController).SetStartCoordinates();
        CloseNote();
    }
}
