/*
 * Stores the steps a click manager runs when this object is clicked in turn, and when it is
 * clicked out of turn.
 */
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;

[System.Obsolete]
public class InteractiveObjectToClick : MonoBehaviour
{
    [SerializeField] private List<ActionStep> _correctClickSteps;
    [SerializeField] private List<ActionStep> _wrongClickSteps;

    public List<ActionStep> CorrectClickSteps => _correctClickSteps;

    public List<ActionStep> WrongClickSteps => _wrongClickSteps;
}
