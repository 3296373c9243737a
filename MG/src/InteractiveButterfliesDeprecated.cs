/*
 * Requires objects to be clicked in list order. A matching click runs that object's ActionList
 * steps, advances the index and hides the object. Any other click runs _wrongClickSteps if the
 * list has entries. The hint is the next object expected.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Obsolete]
public class InteractiveButterfliesDeprecated : InteractiveManager
{
    [SerializeField] private List<GameObject> _objectsToClick;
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
            // The index has already advanced, so minus one addresses the object just clicked.
            _objectsToClick[_nextObjectToClick - 1].SetActive(false);
            return;
        }
        if (_wrongClickSteps.Count != 0)
        {
            Executor.Execute(_wrongClickSteps, gameObject);
        }
    }
}
