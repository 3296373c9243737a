/*
 * Note-type collectible. Once found, it switches the hover cursor to the loupe and turns on the
 * CollectiblesNoteController that Init cached from the same object.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Notes;

public class CollectiblesNotesMechanics : CollectiblesMechanicsBase
{
    private CollectiblesNoteController _collectiblesNoteController;

    #region PUBLIC METHODS

    public override void Init()
    {
        base.Init();
        _collectiblesNoteController = GetComponent<CollectiblesNoteController>();
    }

    protected override void PerformAfterSetFoundIterations()
    {
        _pointerEnterHandler.CursorType = CURSORTYPE.LOUPE;
        _collectiblesNoteController.enabled = true;
    }
    #endregion
}
