/*
 * Interactive with nothing to hint at that activates its win action as soon as it is enabled.
 */
using System.Collections.Generic;
using UnityEngine;
using Utilities;

public class InteractiveDummy : InteractiveManager
{
    public override List<GameObject> GetHintObject()
    {
        return new List<GameObject>();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        _winAction.SetActive(true);
    }
}
