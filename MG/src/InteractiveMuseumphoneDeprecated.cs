/*
 * Checks clicks against an ordered list of objects, each paired by index with a green lamp. A
 * correct click runs the clicked object's steps followed by that green lamp's steps, except the
 * final correct click, which only activates _winAction. A wrong click runs the clicked object's
 * steps followed by the red lamp's steps. When _shouldRedLampAdjustPosition is set, the red lamp
 * first moves onto the green lamp for the current position.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

[System.Obsolete]
public class InteractiveMuseumphoneDeprecated : InteractiveManager
{
    [SerializeField] List<GameObject> _objectsToClick;
    [SerializeField] List<GameObject> _greenLamps;
    [SerializeField] GameObject _redLamp;
    [SerializeField] 
    [Tooltip("Should red lamp's position always equal current green lamp or not.")]
    private bool _shouldRedLampAdjustPosition;
    private List<ActionStep> _redLampActionSteps;
    int _nextObjectToClick;

    public override List<GameObject> GetHintObject()
    {
        List<GameObject> objects = new List<GameObject>();
        objects.Add(_objectsToClick[_nextObjectToClick]);
        return objects;
    }
    
    private void Awake() {
        // Cached once here, so the red lamp needs its ActionList before Awake runs.
        _redLampActionSteps = _redLamp.GetComponent<ActionList>().ActionSteps;
    }

    public void ClickNumber(GameObject number)
    {
        if (number == _objectsToClick[_nextObjectToClick])
        {
            // Read before the index advances, so this is the lamp paired with the object just
            // clicked.
            var greenLampsActions = _greenLamps[_nextObjectToClick].GetComponent<ActionList>().ActionSteps;
            _nextObjectToClick++;

            if (_nextObjectToClick == _objectsToClick.Count) _winAction.SetActive(true);
            else
                Executor.Execute(number.GetComponent<ActionList>().ActionSteps.
                    Concat(greenLampsActions).ToList(), gameObject);
        }
        else
        {   
            if (_shouldRedLampAdjustPosition)
            {
                _redLamp.transform.position = _greenLamps[_nextObjectToClick].transform.position;
            }
            Executor.Execute(number.GetComponent<ActionList>().ActionSteps.
                Concat(_redLampActionSteps).ToList(), gameObject);
        }
    }
}
