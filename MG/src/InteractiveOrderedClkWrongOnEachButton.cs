/*
 * Checks clicks on InteractiveObjectToClick components against their list order and runs the
 * clicked object's own correct or wrong steps. A correct click advances the index and, by default,
 * hides the object. A wrong click leaves progress unchanged and hides the clicked object only when
 * _disableWrongClickedObjects is set.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Obsolete]
public class InteractiveOrderedClkWrongOnEachButton : InteractiveManager
{
    [SerializeField] private List<InteractiveObjectToClick> _objectsToClick;
    [Tooltip("Set this one to True only if wrong clicked objects aren't needed")]
    [SerializeField] private bool _disableWrongClickedObjects;
    [SerializeField] private bool _disableObjectsOnCorrectClick = true;
    int _nextObjectToClick;

    public override List<GameObject> GetHintObject()
    {
        List<GameObject> objects = new List<GameObject>();
        objects.Add(_objectsToClick[_nextObjectToClick].gameObject);
        return objects;
    }

    public void ClickObject(InteractiveObjectToClick clickedObject)
    {
        if (clickedObject == _objectsToClick[_nextObjectToClick])
        {
            Executor.Execute(clickedObject.CorrectClickSteps, gameObject);
            _nextObjectToClick++;
            if (_disableObjectsOnCorrectClick)
            {
                // The index was already advanced, so minus one addresses the object just clicked.
                _objectsToClick[_nextObjectToClick - 1].gameObject.SetActive(false);
            }
        }
        else
        {
            Executor.Execute(clickedObject.WrongClickSteps, gameObject);
            if (_disableWrongClickedObjects)
            {
                clickedObject.gameObject.SetActive(false);
            }
        }
    }
}
