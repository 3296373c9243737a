/*
 * Highlights the inventory icon of the item tied to this object's OnDropEvent while the object is
 * enabled. Objects not flagged as in a zone or dialogue listen to zone and dialogue events, drop
 * the highlight while a zone is active or a dialogue starts, and restore it afterwards. Only
 * complete items are highlighted, and adding the matching item applies the highlight again.
 */
using DialogueSystem;
using UnityEngine;

[RequireComponent(typeof(OnDropEvent))]
public class InventoryItemHighlighter : MonoBehaviour
{
    /// <summary>
    /// This value and _isInZoneOrDialogue are read once in Awake from the OnDropEvent.
    /// </summary>
    private InventoryObjectData _invItem;
    private bool _isInZoneOrDialogue;
    private bool _isHighlighted;
    /// <summary>
    /// These flags start false and change only through the zone and dialogue events, not from the
    /// state at enable time.
    /// </summary>
    private bool _isAnyZoneActive;
    private bool _isAnyDialogueActive;

    private void Awake()
    {
        var drop = GetComponent<OnDropEvent>();
        _invItem = drop.InvObj;
        _isInZoneOrDialogue = drop.IsInZoneOrDialogue;
    }

    private void OnEnable()
    {
        if (_invItem == null)
        {
            Debug.LogWarning("You are trying to highlight null inv item. Check reference on " + gameObject.name +
                             " object");
            return;
        }

        Inventory.OnAddToInventory += OnAddToInventory;
        if (!_isInZoneOrDialogue)
        {
            PlayerInfo.Instance.OnActiveZoneChanged += OnActiveZoneChanged;

            DialogueManagerWrapper.OnDialogueStart += OnDialogueStart;
            DialogueManagerWrapper.OnDialogueFinish += OnDialogueFinish;
        }

        if (_isInZoneOrDialogue || (!_isAnyZoneActive && !_isAnyDialogueActive))
            Highlight(true);
    }

    private void OnDisable()
    {
        Inventory.OnAddToInventory -= OnAddToInventory;

        if (!_isInZoneOrDialogue)
        {
            PlayerInfo.Instance.OnActiveZoneChanged -= OnActiveZoneChanged;

            DialogueManagerWrapper.OnDialogueStart -= OnDialogueStart;
            DialogueManagerWrapper.OnDialogueFinish -= OnDialogueFinish;
        }

        if (!_isHighlighted) return; //Check on highlighted state due to OnActiveZoneChanged event while disabled state

        Highlight(false);
    }

    private void Highlight(bool state)
    {
        // Never highlights once PlayerInfo reports this object's event as done. _isHighlighted
        // changes only when a complete icon is found, so a missing or incomplete item leaves it as
        // it was.
        if (state && PlayerInfo.Instance.IsEventDone(gameObject)) return;

        if (Inventory.Instance != null)
        {
            var iconObj = Inventory.Instance.FindCompleteObjectInInventory(_invItem.name);
            if (iconObj != null)
            {
                _isHighlighted = state;
                iconObj.GetComponent<IconController>().HighlightItem(state, gameObject);
            }
        }
    }

    /// <summary>
    /// Acts only on transitions: the highlight is removed when a zone becomes active and restored
    /// when none is.
    /// </summary>
    private void OnActiveZoneChanged()
    {
        _isAnyZoneActive = PlayerInfo.Instance.ActiveZone != null;
        if (_isHighlighted && _isAnyZoneActive) Highlight(false);
        else if (!_isHighlighted && !_isAnyZoneActive) Highlight(true);
    }

    private void OnDialogueStart()
    {
        _isAnyDialogueActive = true;
        if (_isHighlighted) Highlight(false);
    }

    private void OnDialogueFinish()
    {
        _isAnyDialogueActive = false;
        if (!_isHighlighted) Highlight(true);
    }

    /// <summary>
    /// Covers items acquired after the object was enabled, using the same zone and dialogue
    /// condition as OnEnable.
    /// </summary>
    private void OnAddToInventory(string invName)
    {
        if (invName == _invItem.name)
            if (_isInZoneOrDialogue || (!_isAnyZoneActive && !_isAnyDialogueActive))
                Highlight(true);
    }
}
