/*
 * Accepts clicks on the listed objects in any order. Each clicked object is removed from
 * _objectsToClick, so a repeat click counts as wrong. Each accepted click runs the object's own
 * ActionList steps. The click that empties the list runs those steps followed by
 * _wonInteractiveSteps as one combined list. Clicks on anything else run _wrongClickSteps, and the
 * hint is the first object still left.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Obsolete]
public class InteractiveUnordered : InteractiveManager
{
    [SerializeField] private List<GameObject> _objectsToClick;
    [SerializeField] private List<ActionStep> _wrongClickSteps;
    [SerializeField] private List<ActionStep> _wonInteractiveSteps;

    private GameObject _clickedObject;

    public override List<GameObject> GetHintObject()
    {
        List<GameObject> objects = new List<GameObject>();
        objects.Add(_objectsToClick[0]);
        return objects;
    }

    public void ClickNumber(GameObject number)
    {
        if (_objectsToClick.Contains(number))
        {
            // Stored so the helper methods can read the clicked object's ActionList.
            _clickedObject = number;
            _objectsToClick.Remove(number);
            if (HasWonInteractive())
                Executor.Execute(GenerateWonActionList(), gameObject);
            else
                Executor.Execute(ObtainClickedObjectActionList(), gameObject);
        }
        else
        {
            Executor.Execute(_wrongClickSteps, gameObject);
        }
    }

    private bool HasWonInteractive()
    {
        if (_objectsToClick.Count == 0){
            return true;
        }
        return false;
    }

    List<ActionStep> ObtainClickedObjectActionList()
    {
        return _clickedObject.GetComponent<ActionList>().ActionSteps;
    }

    List<ActionStep> GenerateWonActionList()
    {
        // Builds a fresh list holding the clicked object's steps first, then the win steps in
        // order.
        List<ActionStep> actionStepsList = new List<ActionStep>();
        foreach(ActionStep actionStep in ObtainClickedObjectActionList())
        {
            actionStepsList.Add(actionStep);
        }
        for (int i = 0; i < _wonInteractiveSteps.Count; i++)
        {
            actionStepsList.Add(_wonInteractiveSteps[i]);
        }
        return actionStepsList;
    }
}
