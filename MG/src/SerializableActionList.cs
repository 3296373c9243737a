/*
 * Wraps action steps so Unity can serialize a list of such lists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SerializableActionList
{
    [SerializeField] private List<ActionStep> _actionSteps;

    public List<ActionStep> ActionSteps { get => _actionSteps; set => _actionSteps = value; }
}
