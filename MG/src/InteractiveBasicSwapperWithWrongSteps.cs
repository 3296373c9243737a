/*
 * Runs the same click-to-swap puzzle as the basic swapper, with no sprite changes, but records
 * which slots are correct and remembers the indices of the two clicked objects. After a swap that
 * does not solve the puzzle, it runs _wrongOrderSteps when neither clicked index is now marked
 * correct. CheckWin must run before IsSwapSuccessful, because it refreshes _areCorrectOrders for
 * the new order.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class InteractiveBasicSwapperWithWrongSteps : InteractiveManager
{
    [SerializeField] private List<GameObject> _activeObjects;
    [SerializeField] private List<int> _order = new List<int>();
    [SerializeField] private List<ActionStep> _wrongOrderSteps = new List<ActionStep>();
    [SerializeField] private AudioClip SelectSound;
    [SerializeField] private AudioClip SwapSound;

    private GameObject _selectedObject;
    private List<Button> _buttonComponents = new List<Button>();
    /// <summary>
    /// Holds one flag per slot, filled by CheckWin. The flags are all false until the first swap is
    /// checked.
    /// </summary>
    private bool[] _areCorrectOrders;

    /// <summary>
    /// These are indices into _activeObjects, so every clicked object must be in that list, or the
    /// lookup in IsSwapSuccessful would use -1.
    /// </summary>
    private int _selectedObjectIndex;
    private int _objectToSwapIndex;    

    void Start()
    {
        PopulateButtonsList();
        InitializeBoolArray();
    }

    public void OnClickObject(GameObject selected)
    {
        if (!_selectedObject)
        {
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(SelectSound, false, 1f, 1f);

            _selectedObject = selected;
            _selectedObjectIndex = FindSelectedIndex(_selectedObject);

            var _transform = _selectedObject.transform;
            _transform.GetChild(1).gameObject.SetActive(true);
            _transform.SetAsLastSibling();
        }
        else if (_selectedObject == selected)
        {
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(SelectSound, false, 1f, 1f);

            _selectedObject.transform.GetChild(1).gameObject.SetActive(false);
            _selectedObject = null;
        }
        else
        {
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(SwapSound, false, 1f, 1f);

            var transform = selected.transform;
            _objectToSwapIndex = FindSelectedIndex(selected);

            selected.transform.GetChild(1).gameObject.SetActive(false);
            _selectedObject.transform.GetChild(1).gameObject.SetActive(false);
            transform.SetAsLastSibling();
            StartCoroutine(SwapObjects(_selectedObject, selected));
        }
    }

    /// <summary>
    /// Moves both objects at 300 units per second until they reach each other's start positions. It
    /// then swaps the matching _order slots and checks the result, all while LockController is
    /// locked.
    /// </summary>
    private IEnumerator SwapObjects(GameObject first, GameObject second)
    {
        LockController.Instance.Lock(this);
        var firstPosition = first.transform.position;
        var secondPosition = second.transform.position;

        while (first.transform.position != secondPosition && second.transform.position != firstPosition)
        {
            float speed = 300 * Time.deltaTime;
            first.transform.position = Vector3.MoveTowards(first.transform.position, secondPosition, speed);
            second.transform.position = Vector3.MoveTowards(second.transform.position, firstPosition, speed);
            yield return null;
        }


        var firstIndex = _activeObjects.FindIndex(x => x == first);

        var secondIndex = _activeObjects.FindIndex(x => x == second);

        // This turns each object index into the _order slot that holds it. With _order [1,2,0] and
        // objects 0 and 1, the slots are 2 and 0, and the swap gives [0,2,1].
        firstIndex = _order.FindIndex(x => x == firstIndex);

        secondIndex = _order.FindIndex(x => x == secondIndex);


        var temp = _order[secondIndex];

        _order[secondIndex] = _order[firstIndex];

        _order[firstIndex] = temp;

        _selectedObject = null;

        first.transform.GetChild(1).gameObject.SetActive(false);
        second.transform.GetChild(1).gameObject.SetActive(false);

        // In the example above, slot 0 becomes correct, so index 0 is flagged and no wrong steps
        // run.
        if (CheckWin())
        {
            _winAction.SetActive(true);
        }
        else
        {
            if(!IsSwapSuccessful())
            {
                ExecuteWrongOrderSteps();
            }
        }
        LockController.Instance.UnLock(this);
    }

    /// <summary>
    /// Besides returning the result, this refreshes every flag in _areCorrectOrders and disables
    /// the Button of each correctly placed slot.
    /// </summary>
    private bool CheckWin()
    {
        var win = true;

        for (var i = 0; i < _order.Count; i++)
        {
            if (_order[i] != i)
            {
                _areCorrectOrders[i] = false;
                win = false;
            }
            else
            {
                _areCorrectOrders[i] = true;
                // Turn off button for correct ones
                _buttonComponents[i].enabled = false;
            }
        }
        

        return win;
    }

    /// <summary>
    /// Returns the first wrong slot and the object its entry points to, or null once every slot is
    /// correct.
    /// </summary>
    public override List<GameObject> GetHintObject()
    {
        var result = new List<GameObject>();
        for (var i = 0; i < _order.Count; i++)
        {
            if (_order[i] != i)
            {
                result.Add(_activeObjects[i]);
                result.Add(_activeObjects[_order[i]]);
                return result;
            }
        }

        return null;
    }

    private void PopulateButtonsList()
    {
        foreach (var obj in _activeObjects)
        {
            _buttonComponents.Add(obj.GetComponent<Button>());
        }
    }

    private void ExecuteWrongOrderSteps()
    {
        Executor.Execute(_wrongOrderSteps, gameObject);
    }

    private void InitializeBoolArray()
    {
        _areCorrectOrders = new bool[_activeObjects.Count];
        for (var i = 0; i < _areCorrectOrders.Length; i++)
        {
            _areCorrectOrders[i] = false;
        }
    }

    //this method checks if one of swappable objects is in correct order
    private bool IsSwapSuccessful()
    {
        // This returns false only when both clicked indices are flagged wrong after the swap.
        if (!_areCorrectOrders[_selectedObjectIndex] && !_areCorrectOrders[_objectToSwapIndex])
        {
            return false;
        }
        return true;
    }

    private int FindSelectedIndex(GameObject selectedObject)
    {
        // The search covers the whole list, giving the first position of the object or -1.
        return _activeObjects.FindIndex(0, _activeObjects.Count, x => x == selectedObject);
    }
}
