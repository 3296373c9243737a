/*
 * Marks a drop target for the inventory item _invObj; DropSuccess raises OnDropSuccess, and Load
 * deactivates the target. Input and hint checks depend on the enclosing zone: there must be no
 * zone, a ZZController with an active gate, or an InvZoneController whose item is complete in
 * inventory. Only a BoxCollider2D counts as input, and a missing one means inactive.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class OnDropEvent : ActionList, IDebuggable
{
    /// <summary>
    /// FormerlySerializedAs keeps values saved under the field name _isInZone loading into this
    /// field.
    /// </summary>
    [FormerlySerializedAs("_isInZone")][SerializeField]
    private bool _isInZoneOrDialogue;
    [SerializeField]
    private InventoryObjectData _invObj;
    [SerializeField]
    private bool _doNotReturnInvToInventoryNow;

    public event Action OnDropSuccess;

    public bool IsInZoneOrDialogue
    {
        get => _isInZoneOrDialogue;
        set => _isInZoneOrDialogue = value;
    }

    public InventoryObjectData InvObj
    {
        get => _invObj;
        set => _invObj = value;
    }
    public bool DoNotReturnInvToInventoryNow => _doNotReturnInvToInventoryNow;

    public void DropSuccess()
    {
        OnDropSuccess?.Invoke();
    }

    public override void Load()
    {
        gameObject.SetActive(false);

        base.Load();
    }

    public bool IsInputActive()
    {
        if (gameObject.activeSelf)
        {
            var col = GetComponent<BoxCollider2D>();
            if (col != null)
                return col.enabled;

            return false;
        }

        return false;
    }

    private void HintableInit()
    {
        if (!_isHintableInited)
        {
            _isHintableInited = true;
            _hintableRoot = GetComponentInParent<ZoneControllerBase>(true);
            _hintableRootName = _hintableRoot == null ? GetName() : _hintableRoot.name;
        }
    }

    /// <summary>
    /// Example: inside a ZZController whose gate is inactive, the first test fails and the second
    /// needs an InvZoneController, so the result is false.
    /// </summary>
    public bool IsHintableActive()
    {
        HintableInit();
        if (_hintableRoot == null || _hintableRoot is ZZController { Gate: { activeInHierarchy: true } })
        {
            if (gameObject.activeSelf)
            {
                var col = GetComponent<BoxCollider2D>();
                if (col != null)
                    return col.enabled;

                return false;
            }

            return false;
        }

        if (_hintableRoot is InvZoneController && Inventory.Instance.FindCompleteObjectInInventory(_hintableRootName) != null)
        {
            if (gameObject.activeSelf)
            {
                var col = GetComponent<BoxCollider2D>();
                if (col != null)
                    return col.enabled;

                return false;
            }
            return false;
        }

        return false;
    }

    public override bool IsHintable()
    {
        HintableInit();
        if (_hintableRoot == null || _hintableRoot is ZZController { Gate: { activeInHierarchy: true } })
        {
            // _invObj must be assigned, since its name is read to check that the item to drop is
            // held.
            return gameObject.activeSelf && !PlayerInfo.Instance.IsEventDone(gameObject) && Inventory.Instance.FindCompleteObjectInInventory(_invObj.name) != null;
        }

        return _hintableRoot is InvZoneController && Inventory.Instance.FindCompleteObjectInInventory(_hintableRootName) != null && (gameObject.activeSelf && 
            !PlayerInfo.Instance.IsEventDone(gameObject) && 
            Inventory.Instance.FindCompleteObjectInInventory(_invObj.name) != null);
    }

    /// <summary>
    /// Uses _hintableRoot as set by an earlier IsHintable or IsHintableActive call. If the target
    /// is visible and the item is held, it points at itself and sets isResetHint. Otherwise it
    /// points to the ZZ gate or the zone's inventory item, and with no zone it logs and returns
    /// null.
    /// </summary>
    public override List<GameObject> GetHintTarget(ref bool isResetHint)
    {
        GameObject inventoryObject = Inventory.Instance.FindCompleteObjectInInventory(_invObj.name);

        if (gameObject.activeInHierarchy && inventoryObject != null)
        {
            isResetHint = true;
            return new List<GameObject> { gameObject };
        }

        if (_hintableRoot == null)
        {
            Debug.LogWarning(GetType().Name + ": " + _hintableRootName + " has no root and is inactive in hierarchy", gameObject);
            return null;
        }

        if (_hintableRoot is ZZController zzController)
            return new List<GameObject> { zzController.Gate };

        return new List<GameObject> { Inventory.Instance.FindCompleteObjectInInventory(_hintableRootName) };
    }
}
