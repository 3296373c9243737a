/*
 * Requires the objects to be clicked in array order. Each correct click runs that object's
 * ActionList steps and advances. Any wrong click sends progress back to the first object and runs
 * _wrongClickSteps if any are set.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Obsolete]
public class InteractiveOrderedClicksFailable : InteractiveManager
{
    [SerializeField] private GameObject[] _objectsToClick;
    [SerializeField] private List<ActionStep> _wrongClickSteps;
    int _nextObjectToClick;

    public override List<GameObject> GetHintObject()
    {
        List<GameObject> objects = new List<GameObject>();
        objects.Add(_objectsToClick[_nextObjectToClick]);
        return objects;
    }

    public void ClickNumber(GameObject number)
    {
        if (number == _objectsToClick[_nextObjectToClick])
        {
            Executor.Execute(number.GetComponent<ActionList>().ActionSteps, gameObject);
            _nextObjectToClick++;
            return;
        }
        _nextObjectToClick = 0;
        if (_wrongClickSteps.Count != 0)
        {
            Executor.Execute(_wrongClickSteps, gameObject);
        }
    }
}
