/*
 * Runs an ordered clicking puzzle in which each ActionList in _clickOrder must be clicked in turn.
 * A custom cursor follows the pointer while it is over this object and shows a sprite for the
 * current step. A correct click hides the item and runs its steps, and the completion callback
 * moves the index forward. After the last item it turns on _winAction and resets everything. A
 * wrong click runs _wrongClickSteps and may reset progress. Disabling the component also resets
 * progress and brings every item back.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class InteractiveCheckPulse : InteractiveManager, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] private InteractiveCursorController _cursor;
    [SerializeField] private List<ActionList> _clickOrder;
    [SerializeField] private List<ActionStep> _wrongClickSteps;
    [SerializeField] private List<ActionStep> _resetClickSteps;
    [SerializeField] private bool _resetOnWrongClick;

    private int _currentIndex;
    private bool _isSkipAnimationPlaying; 

    /// <summary>
    /// _currentIndex is set back to 0 as soon as it reaches Count, so the lookup stays in range.
    /// </summary>
    public override List<GameObject> GetHintObject()
    {
        var correctList = new List<GameObject>();
        correctList.Add(_clickOrder[_currentIndex].gameObject);
        return correctList;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        StartCoroutine(InitAndStart());
    }

    private IEnumerator InitAndStart()
    {
        // The reset of index and cursor is delayed by WaitForFrames(3) after enabling.
        yield return new WaitForFrames(3);
        _currentIndex = 0;
        _cursor.SetCursor(_currentIndex);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // A new follow loop starts on every enter. StopDrag calls StopAllCoroutines, which also
        // stops InitAndStart or SkipAnimation if either is still running.
        StartCoroutine(DragCoroutine());
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        StopDrag();
    }

    public void SkipInteractive() 
    {
        StartCoroutine(SkipAnimation());
    }

    /// <summary>
    /// Plays the steps of each item from _currentIndex onward, one at a time, waiting for each
    /// completion callback. It neither changes _currentIndex nor turns on the win action.
    /// </summary>
    private IEnumerator SkipAnimation() 
    {
        for (int i = 0; i < _clickOrder.Count; i++) 
        {
            if (_currentIndex <= i) 
            {
                _isSkipAnimationPlaying = true;
                Executor.Execute(_clickOrder[i].ActionSteps, _clickOrder[i].gameObject, () => 
                {
                    _isSkipAnimationPlaying = false;
                });
                yield return new WaitWhile(() => _isSkipAnimationPlaying);
            }
        }
    }

    private void OnEndAnimtion() 
    {
        // With three items, the third correct click raises the index to 3 == Count, which wins the
        // puzzle and resets the index to 0.
        _currentIndex++;
        if (_currentIndex == _clickOrder.Count)
        {
            StopDrag();
            _winAction.SetActive(true);
            _currentIndex = 0;
            _cursor.SetCursor(_currentIndex);
            foreach (var action in _clickOrder)
            {
                action.gameObject.SetActive(true);
            }
        }
        else 
        {
            _cursor.SetCursor(_currentIndex);
        }
    }

    public void ClickNumber(ActionList number)
    {
        // The clicked item is compared by reference with the one expected at _currentIndex.
        // Because the index moves only in OnEndAnimtion, it changes when the steps finish, not at
        // the click.
        if (number == _clickOrder[_currentIndex])
        {
            Executor.Execute(number.ActionSteps, gameObject, OnEndAnimtion);
            number.gameObject.SetActive(false);
        }
        else
        {
            Executor.Execute(_wrongClickSteps, gameObject); 
            if (_resetOnWrongClick)
            {
                 Executor.Execute(_resetClickSteps, gameObject);
                _currentIndex = 0;
                _cursor.SetCursor(_currentIndex);
                foreach (var action in _clickOrder)
                {
                    action.gameObject.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// Leaving the object disabled always resets the puzzle, so progress does not survive being
    /// turned off.
    /// </summary>
    protected override void OnDisable()
    {
        base.OnDisable();
        StopDrag();
        _currentIndex = 0;
        _cursor.SetCursor(_currentIndex);
        foreach (var action in _clickOrder)
        {
            action.gameObject.SetActive(true);
        }
    }

    private IEnumerator DragCoroutine()
    {
        while (true)
        {
            // The system cursor is hidden every frame while the custom cursor is moved to the
            // pointer. StopDrag shows the system cursor again.
            Cursor.visible = false;
            _cursor.gameObject.transform.position = GetMousePos();
            yield return null;
        }
    }

    private void StopDrag()
    {
        StopAllCoroutines();
        Cursor.visible = true;
    }

    private Vector3 GetMousePos()
    {
        return DragDropHelpMethods.GetPointerPosition();
    }
}
