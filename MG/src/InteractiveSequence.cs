/*
 * Puzzle in which objects must be clicked in list order. A correct click hides that object, runs
 * the ActionList steps on it and moves on to the next. A wrong click restarts from the first
 * object, runs _wrongClickSteps and shows every object again.
 */
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;

public class InteractiveSequence : InteractiveManager
{
    [SerializeField]
    private List<GameObject> _objectsToClick;
    [SerializeField]
    private List<ActionStep> _wrongClickSteps;
    
    private int _nextObjectToClick;
    
    public override List<GameObject> GetHintObject()
    {
        return new List<GameObject>() { _objectsToClick[_nextObjectToClick] };
    }
    

    public void ClickNumber(GameObject number)
    {
        if (number == _objectsToClick[_nextObjectToClick])
        {
            DisableButtonsOnSuccess(_nextObjectToClick);
            Executor.Execute(number.GetComponent<ActionList>().ActionSteps, gameObject);
            _nextObjectToClick++;
        }
        else
        {
            // Example: with order A, B, C, clicking A then C hides A, then resets the index to 0
            // and reactivates A.
            _nextObjectToClick = 0;
            Executor.Execute(_wrongClickSteps, gameObject);
            RestoreButtonsOnFail();
        }
    }

    private void RestoreButtonsOnFail()
    {
        foreach (var number in _objectsToClick)
        {
            number.SetActive(true);
        }
    }

    private void DisableButtonsOnSuccess(int currentNumberOfClicks)
    {
        _objectsToClick[currentNumberOfClicks].SetActive(false);
    }
}
