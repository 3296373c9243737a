/*
 * Concrete handlers resolve a TutorialTarget into the scene objects a tutorial points at, each
 * from a different source. Each call returns a new list, and a lookup that finds nothing adds
 * nothing rather than a null entry. TutorialTarget is the serialized description they read: a type
 * plus either an object name or inventory object data.
 */
using System;
using System.Collections.Generic;

using DialogueSystem;

using UnityEngine;
public class DialogueHandler : TutorialHandler
{
    public override List<GameObject> AddTarget(TutorialTarget targetData)
    {
        List<GameObject> res = new();
        foreach (var go in DialogueManagerWrapper.Instance.GetTutorialTargets())
        {
            // Unity's bool conversion drops destroyed objects as well as null references.
            if (go) res.Add(go);
        }
        return res;
    }
}

public class InterfaceButtonHandler : TutorialHandler
{
    public override List<GameObject> AddTarget(TutorialTarget targetData)
    {
        List<GameObject> res = new();
        var go = InterfaceController.Instance.GetButton(targetData.ObjectName);
        if (go) res.Add(go);
        return res;
    }
}

public class InterfacePanelHandler : TutorialHandler
{
    public override List<GameObject> AddTarget(TutorialTarget targetData)
    {
        List<GameObject> res = new();
        var panel = InterfaceController.Instance.GetPanel(targetData.ObjectName);
        if (panel)
        {
            // HO and MG panels are targeted through their Root object; any other panel uses its
            // own GameObject.
            if (panel is HOPanelController)
            {
                res.Add((panel as HOPanelController).Root);
            }
            else if (panel is MGPanelController)
            {
                res.Add((panel as MGPanelController).Root);
            }
            else
            {
                res.Add(panel.gameObject);
            }
        }
        return res;
    }
}

public class InventoryHandler : TutorialHandler
{
    public override List<GameObject> AddTarget(TutorialTarget targetData)
    {
        List<GameObject> res = new();
        // Inventory items are found by the data asset's name, not by ObjectName.
        var go = Inventory.Instance.FindObjectInInventory(targetData.ObjectData.name);
        if (go) res.Add(go);
        return res;
    }
}

public class locationHandler : TutorialHandler
{
    public override List<GameObject> AddTarget(TutorialTarget targetData)
    {
        List<GameObject> res = new();
        var go = LocationController.Current.GetObject(targetData.ObjectName);
        // An object carrying a mini HO controller is swapped for its mini panel root, so the
        // tutorial points at that panel.
        if (go != null && go.TryGetComponent<HOSystem.MiniHOController>(out HOSystem.MiniHOController miniHO))
        {
            res.Add(miniHO.miniPanelRoot.gameObject);
        }
        else if (go)
        {
            res.Add(go);
        }
        return res;
    }
}
#region Wrappers

[Serializable]
public class TutorialTarget
{
    [SerializeField] TutorialTargetType _type;
    [SerializeField] string _objectName;
    [SerializeField] InventoryObjectData _objectData;

    public TutorialTargetType Type { get => _type; private set => _type = value; }
    public string ObjectName { get => _objectName; set => _objectName = value; }
    public InventoryObjectData ObjectData { get => _objectData; set => _objectData = value; }

    /// <summary>
    /// Both optional values default to null. The handler for the type decides which one it reads,
    /// for example the inventory handler reads objectData.
    /// </summary>
    public TutorialTarget(TutorialTargetType type, string objectName = null, InventoryObjectData objectData = null)
    {
        _type = type;
        _objectName = objectName;
        _objectData = objectData;
    }
}
#endregion
