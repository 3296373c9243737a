/*
 * Drives a custom hint that leads the player through a chain of objects once the item named by
 * _invName is held. If that item is missing at Awake, the component subscribes to the inventory's
 * add event and installs the custom hint when the item arrives. The hint controller is given
 * GetCustomHintObjects and ShouldHintDischarge as callbacks. The first picks targets and sets the
 * flag that the second reports. When no target fits, the custom hint is cleared and the regular
 * hint is shown.
 */
using System.Collections.Generic;
using HintSystem;
using UnityEngine;

public class NestedZoneActivator : MonoBehaviour
{
    [Tooltip("Inv that we need to have in inventory in order to set custom hint")]
    [SerializeField] private string _invName;

    [Tooltip("Targets for hint if we have the inv in inventory (in correct order)")]
    [SerializeField] private GameObject[] _hintObjectsForOpen;
    
    [Tooltip("Target for hint if we don't have the inv in inventory")]
    [SerializeField] private GameObject _hintObjectForClose;

    private bool _shouldHintBeDischarged = false;

    private void Awake()
    {
        // The subscription is made only when the item is absent. If it is already held, nothing
        // here installs the hint, and SetCustomHint stays public for outside callers.
        if (Inventory.Instance.FindCompleteObjectInInventory(_invName) == null)
        {
            Inventory.OnAddToInventory += OnAddToInventory;
        }
    }
    
    private void OnAddToInventory(string invName)
    {
        if (invName == _invName)
        {
            // Unsubscribing before setting the hint means a second item with the same name does
            // not reinstall it.
            Inventory.OnAddToInventory -= OnAddToInventory;
            SetCustomHint();
        }
    }

    public void SetCustomHint()
    {
        HintController.Instance.SetCustomHint(gameObject.scene.name,
            GetCustomHintObjects, ShouldHintDischarge);
    }
    
    public void RemoveCustomHint()
    {
        // Clearing passes an empty scene name and no target source, but still hands over the
        // discharge callback.
        HintController.Instance.SetCustomHint("",
            null, ShouldHintDischarge);
    }

    private List<GameObject> GetCustomHintObjects()
    {
        //Set hint objects here depends on inventory items
        if (Inventory.Instance.FindCompleteObjectInInventory(_invName) != null)
        {
            // When the last object in the chain is active, the hint points at it and at the held
            // item, and it is marked to discharge.
            if (_hintObjectsForOpen[_hintObjectsForOpen.Length - 1].activeInHierarchy)
            {
                _shouldHintBeDischarged = true;

                return new List<GameObject>()
                {
                    _hintObjectsForOpen[_hintObjectsForOpen.Length - 1],
                    Inventory.Instance.FindCompleteObjectInInventory(_invName)
                };
            }
            
            // Otherwise the hint goes to the first active object whose successor is inactive. For
            // [A active, B active, C inactive] that is B. If A is inactive, nothing matches and
            // control falls through to clearing.
            for (int i = 0; i < _hintObjectsForOpen.Length; i++)
            {
                if (_hintObjectsForOpen[i].activeInHierarchy &&
                    i + 1 < _hintObjectsForOpen.Length &&
                    !_hintObjectsForOpen[i+1].activeInHierarchy)
                {
                    _shouldHintBeDischarged = false;

                    return new List<GameObject>()
                    {
                        _hintObjectsForOpen[i]
                    };
                }
            }
        }
        //anyway close is not really important as the one below
        else if (_hintObjectForClose.activeInHierarchy)
        {
            _shouldHintBeDischarged = false;

            return new List<GameObject>()
            {
                _hintObjectForClose
            };
        }
        
        // Reaching here means there is nothing to point at. The flag is reset, the custom hint is
        // removed, the regular hint is shown, and an empty list is returned.
        _shouldHintBeDischarged = false;
                
        RemoveCustomHint();
        
        HintController.Instance.ShowHint();

        return new List<GameObject>();
    }

    private bool ShouldHintDischarge()
    {
        return _shouldHintBeDischarged;
    }

    private void OnDestroy()
    {
        // This covers the case where the item never arrived, so the static event keeps no
        // reference to a destroyed component.
        Inventory.OnAddToInventory -= OnAddToInventory;
    }
}
