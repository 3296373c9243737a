/*
 * Runs a placement puzzle. Selecting one of _objectsToSet shows its focus child and its parent of
 * candidate positions. Picking a position runs that position's steps, then OnPositionSet records
 * the result. Two bool arrays indexed like _objectsToSet track which objects are placed and which
 * are placed correctly. Once all are placed, the win steps run if every placement was correct;
 * otherwise _wrongClickSteps run and everything is cleared and shown again. Hints point at the
 * selected object's correct position or at the first unplaced object.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

[System.Obsolete]
public class InteractiveTimeTDVersion : InteractiveManager
{
    [SerializeField][Tooltip("The Button objects to set positions for. The order in list should match the order in the hierarchy.")]
    private List<GameObject> _objectsToSet = new List<GameObject>();

    [Tooltip("Zero-based index of correct positions for all objects. The order of indices has to match the order in Objects To Set")]
    [SerializeField] int[] _correctPositionsIndices;

    [Tooltip("The parents for button positions for the objects above. The order in list should match the order in the hierarchy.")]
    [SerializeField]
    private List<GameObject> _objectPositionsParents = new List<GameObject>();

    [SerializeField] private List<ActionStep> _wrongClickSteps = new List<ActionStep>();

    /// <summary>
    /// Holds one flag per entry of _objectsToSet; the array is sized in Start.
    /// </summary>
    private bool[] _areCorrectPositions;
    private bool[] _arePositionsSet;
    private GameObject _selectedObject;
    /// <summary>
    /// Set in SetPosition and kept until Deselect, because the check in CorrectnessCheck runs
    /// later, from the Executor callback.
    /// </summary>
    private GameObject _clickedPosition;
    private GameObject _selectedObjectFocus;
    /// <summary>
    /// Indexes _objectsToSet, _objectPositionsParents, _correctPositions and both flag arrays in
    /// step.
    /// </summary>
    private int _selectedObjectIndex;
    private GameObject[] _correctPositions;
    
    private void Start() 
    {
        _areCorrectPositions = GenerateBoolArray();
        _arePositionsSet = GenerateBoolArray();
  
        _correctPositions = GeneratePositionsArray();
        
        InitializePositionsBoolArrays();
        // _objectPositionsParents and _correctPositionsIndices need at least as many entries as
        // _objectsToSet, since they are indexed together here.
        InitializeCorrectPositions();
    }
    
    public void Select(GameObject clickedObject)
    {
        // Closing the previous selection first hides its focus and positions, so only one selector
        // is open at a time.
        Deselect(); // close opened position selector

        _selectedObject = clickedObject;

        _selectedObjectIndex = SelectedObjectIndex(_selectedObject);
        
        // The object's first child acts as its selection highlight.
        _selectedObjectFocus = _selectedObject.transform.GetChild(0).gameObject;
        _selectedObjectFocus.SetActive(true);
        
        _objectPositionsParents[_selectedObjectIndex].SetActive(true);
    }

    public void Deselect()
    {
        if (_selectedObject != null) 
        {
            _selectedObjectFocus.SetActive(false);
            _selectedObjectFocus = null;
            _objectPositionsParents[_selectedObjectIndex].SetActive(false);
            _selectedObject = null;
            _clickedPosition = null;
        }
    }

    /// <summary>
    /// Needs an active selection, because DisableSetObject and OnPositionSet use _selectedObject
    /// and _selectedObjectIndex.
    /// </summary>
    public void SetPosition(GameObject positionClicked)
    {
        _clickedPosition = positionClicked;

        DisableSetObject();
        
        // OnPositionSet is handed to Executor as a callback, so the flags and the correctness
        // check wait for it.
        Executor.Execute(positionClicked.GetComponent<ActionList>().ActionSteps, gameObject, OnPositionSet);
    }

    private void OnPositionSet()
    {
        _arePositionsSet[_selectedObjectIndex] = true;
        
        CorrectnessCheck();
    }

    private void CorrectnessCheck()
    {
        // both checks are made because AreAllPositionsSet is evaluated first if it's true
        // will still check AreAllPositionsCorrect, returning true only if position are also all correct
        if (ComparePositions(_clickedPosition, _correctPositions[_selectedObjectIndex]))
            _areCorrectPositions[_selectedObjectIndex] = true;

        // Example with three objects: after the third placement both arrays are full. If one
        // placement was wrong, the wrong steps run, both arrays reset and all three objects
        // reappear to be placed again.
        if (AreAllPositionsSet() && AreAllPositionsCorrect()) {
            Executor.Execute(_winAction.GetComponent<ActionList>().ActionSteps, gameObject);
        }
        else if (AreAllPositionsSet() && !AreAllPositionsCorrect()) {
           Executor.Execute(_wrongClickSteps, gameObject);
           // Clears both flag arrays. _correctPositions stays cached because it depends only on
           // the configuration.
           InitializePositionsBoolArrays();
           ReEnableObjectsToSet();
        }
        
        // Runs after the check because the check reads _clickedPosition, which Deselect clears.
        Deselect();
    }

    /// <summary>
    /// Returns true only when every flag is true. An empty array gives false because result starts
    /// false.
    /// </summary>
    private bool AreAllPositionsCorrect()
    {
        var result = false;
        
        foreach (var isCorrect in _areCorrectPositions)
        {
            if (isCorrect)
                result = true;
            else
            {
                result = false;
                break;
            }
        }

        return result;
    }
    
    /// <summary>
    /// Same rule as AreAllPositionsCorrect, applied to the placed flags.
    /// </summary>
    private bool AreAllPositionsSet()
    {
        var result = false;
        
        foreach (var isSet in _arePositionsSet)
        {
            if(isSet)
                result = true;
            else
            {
                result = false;
                break;
            }
        }

        return result;
    }

    public override List<GameObject> GetHintObject()
    {
        // if click was made, show correct position for selected position or show the next best position where to put an object                        
        if (_selectedObject != null) {
            // While an object is selected, the hint is that object's correct position.
            var posToHint = new List<GameObject>();
            posToHint.Add(GetCorrectPosition());
            return posToHint;
        } 
            
        var objToHint = new List<GameObject>();
        // Otherwise the hint is the first object whose placed flag is still false.
        objToHint.Add(DetectUnsetPositionForHint());
        return objToHint;
    }

    private int SelectedObjectIndex(GameObject targetObject) {
       // Matches by reference to the clicked object and gives -1 when it is not in the list.
       int index = _objectsToSet.FindIndex(0, _objectsToSet.Count, x => x.gameObject == targetObject);

        if (index < 0) return -1;
        
        return index;
    }

    private void InitializePositionsBoolArrays()
    {
        for (int i = 0; i < _objectsToSet.Count; i++)
        {
            _areCorrectPositions[i] = false;
            _arePositionsSet[i] = false;
        }
    }
    
    private void InitializeCorrectPositions()
    {
        for (int i = 0; i < _objectsToSet.Count; i++)
        {
            // GetChild uses the configured zero-based index, so an index of 2 picks the third
            // position under that object's parent.
            _correctPositions[i] = _objectPositionsParents[i].transform.GetChild(_correctPositionsIndices[i]).gameObject;
        }
    }
    
    private void ReEnableObjectsToSet()
    {
        foreach (var obj in _objectsToSet)
        {
            // Shows every object again, since DisableSetObject hid each one as it was placed.
            obj.SetActive(true);
        }
    }
    
    private void DisableSetObject()
    {
        _selectedObject.SetActive(false);
        _selectedObjectFocus.SetActive(false);
    }
    
    private bool ComparePositions(GameObject clickedPosition, GameObject correctPosition)
    {
        // True when the chosen position is the same object as the cached correct position for the
        // selected index.
        if (_clickedPosition == _correctPositions[_selectedObjectIndex])
            return true;
        else
            return false;
    }

    private GameObject GetCorrectPosition()
    {
       return _correctPositions[_selectedObjectIndex];
    }

    private bool[] GenerateBoolArray()
    {
        return new bool[_objectsToSet.Count];
    }
    
    private GameObject[] GeneratePositionsArray()
    {
        return new GameObject[_objectsToSet.Count];
    }

    private GameObject DetectUnsetPositionForHint()
    {
        var index = Array.FindIndex(_arePositionsSet, 0, _arePositionsSet.Length, x => x == false);
        
        return _objectsToSet[index];
    }
}
