/*
 * Base for antidote stages, holding the win event object and the ordered action lists whose count
 * sizes each stage's share of the state.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class MgAntidotepreparationStage : MgStage
{
    [SerializeField] protected GameObject _winEvent;
    [SerializeField] protected List<ActionList> _rightOrder ;


    public GameObject WinEvent { get => _winEvent; set => _winEvent = value; }
    public List<ActionList> RightOrder { get => _rightOrder; set => _rightOrder = value; }
}
