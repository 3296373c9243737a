/*
 * Checks clicks against an ordered object list. A correct click runs that object's steps and turns
 * on the progress mark with the same index before advancing. A wrong click runs _wrongClickSteps
 * when that list is not empty. Progress is never reset.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Obsolete]
public class InteractiveRmMikesHousePhone : InteractiveManager
{ 
    [SerializeField]
    private List<UnityEngine.GameObject> _objectsToClick;
    [SerializeField]
    private List<ActionStep> _wrongClickSteps;
    [SerializeField]
    private List<UnityEngine.GameObject> _progressMarks;
    int _nextObjectToClick;

    public override List<GameObject> GetHintObject() {
        List<GameObject> objects = new List<GameObject>();
        objects.Add(_objectsToClick[_nextObjectToClick]);
        return objects;
    }

    public void ClickNumber(GameObject number) {
        if (number == _objectsToClick[_nextObjectToClick]) {
            Executor.Execute(number.GetComponent<ActionList>().ActionSteps, gameObject);
            EnableProgressMark(_nextObjectToClick);
            _nextObjectToClick++;
        }
        else {
            if (_wrongClickSteps.Count > 0)
            {
                Executor.Execute(_wrongClickSteps, gameObject);
            }
        }
    }

    private void EnableProgressMark(int objectIndex) {
        // An empty _progressMarks list turns marks off. Otherwise the list needs one entry per
        // object to click.
        if (_progressMarks.Count != 0) 
            _progressMarks[objectIndex].SetActive(true); 
    }
}
