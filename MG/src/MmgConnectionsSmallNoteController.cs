/*
 * Adds a chosen state to a small note in the connections puzzle. MmgInit loads the note, links the
 * stage, passes the choose sound to the big note and records the note's local start position. That
 * position is used later by BlockNote and SetStartCoordinates. Pressing the note offers choose
 * when it is not chosen and remove when it is.
 */
using MG.Connections;
using Notes;
using UnityEngine;
using UnityEngine.EventSystems;

public class MmgConnectionsSmallNoteController : SmallUniversalNoteController
{
    [SerializeField] private GameObject _checkMarkObject;
    private bool _isChosen;

    private MmgConnectionsStage _mmgManager;

    private Vector2 _startCoordinates;


    public bool IsChosen { get => _isChosen;  set => _isChosen = value; }

    public void MmgInit(MmgConnectionsStage mmgManager, AudioClip chooseButtonSound)
    {
        Load();
        _mmgManager = mmgManager;
        (_bigNote as MmgConnectionsBigNoteController).ChooseButtonSound = chooseButtonSound;
        _startCoordinates = transform.localPosition;
    }

    public override void OnPointerDown(PointerEventData eventData)
    {
        base.OnPointerDown(eventData);
        (_bigNote as MmgConnectionsBigNoteController).ActivateChooseButton(!_isChosen, _mmgManager);
    }

    public void BlockNote(bool toBlock)
    {
        // Unblocking restores raycasts and hides the mark, but still moves the note back to its
        // start.
        _canvasGroup.blocksRaycasts = !toBlock;
        transform.localPosition = _startCoordinates;
        _checkMarkObject.SetActive(toBlock);
    }
    public void SetStartCoordinates()
    {
        _isChosen = false;
        transform.localPosition = _startCoordinates;
        _mmgManager.RemoveNote(this);
    }
    public void SetInquiryCoordinates()
    {
        _isChosen = true;
        _mmgManager.ChooseNote(this);
    }
}
