/*
 * Runs a swap puzzle in which the player clicks one object to select it and a second one to swap
 * their screen positions. _order is a permutation that counts as solved when every entry equals
 * its index. After each swap, CheckWin disables the buttons of the correctly placed slots. When
 * the option is set, it also gives each slot its correct or incorrect texture. A solved order
 * turns on _winAction, and the swap runs under LockController from the start of the move to the
 * end of the check.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Interactive Basic Swapper
/// </summary> 
public class InteractiveBasicSwapper : InteractiveManager
{
    /// <summary>
    /// Each object needs a Button, plus at least two children: child 1 is the selection marker, and
    /// child 0 holds the Image used for sprite changes.
    /// </summary>
    [SerializeField] private List<GameObject> _activeObjects;
    /// <summary>
    /// Swaps exchange entries here, and the puzzle is solved when _order[i] == i for every i.
    /// </summary>
    [SerializeField] private List<int> _order = new List<int>();

    [Tooltip("Set to True if sprite change on correct swap is needed")]
    [SerializeField] private bool _areSpritesChangingOnCorrectSwap = false;
    /// <summary>
    /// Both texture lists are indexed by slot, like _order, and are read only when sprite changing
    /// is on.
    /// </summary>
    [SerializeField] private List<Texture2D> _incorrectSprite;
    [SerializeField] private List<Texture2D> _correctSprite;

    [SerializeField] private AudioClip _selectSound;
    [SerializeField] private AudioClip _swapSound;

    /// <summary>
    /// Null means nothing is selected. It is reset only after a swap finishes or when the same
    /// object is clicked again.
    /// </summary>
    private GameObject _selectedObject;
    private List<Button> _buttonComponents = new List<Button>();

    void Start()
    {
        PopulateButtonsList();
    }

    /// <summary>
    /// A first click selects an object and shows its marker, a click on the same object deselects
    /// it, and a click on another object starts a swap.
    /// </summary>
    public void OnClickObject(GameObject selected)
    {
        if (!_selectedObject)
        {
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_selectSound, false, 1f, 1f);

            _selectedObject = selected;
            var _transform = _selectedObject.transform;
            _transform.GetChild(1).gameObject.SetActive(true);
            // Moving the object to the last sibling draws it above the other UI objects under the
            // same parent.
            _transform.SetAsLastSibling();
        }
        else if (_selectedObject == selected)
        {
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_selectSound, false, 1f, 1f);

            _selectedObject.transform.GetChild(1).gameObject.SetActive(false);
            _selectedObject = null;
        }
        else
        {
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_swapSound, false, 1f, 1f);

            var transform = selected.transform;
            selected.transform.GetChild(1).gameObject.SetActive(false);
            _selectedObject.transform.GetChild(1).gameObject.SetActive(false);
            transform.SetAsLastSibling();
            StartCoroutine(SwapObjects(_selectedObject, selected));
        }
    }

    /// <summary>
    /// Both objects move toward each other's start positions at 300 units per second until they
    /// arrive. Then the swap is applied to _order and the result is checked.
    /// </summary>
    private IEnumerator SwapObjects(GameObject first, GameObject second)
    {
        LockController.Instance.Lock(this);
        var firstPosition = first.transform.position;
        var secondPosition = second.transform.position;
        
        // Both objects cover the same distance at the same speed, and MoveTowards lands exactly on
        // its target, so they arrive on the same frame.
        while (first.transform.position != secondPosition && second.transform.position != firstPosition)
        {
            float speed = 300 * Time.deltaTime;
            first.transform.position = Vector3.MoveTowards(first.transform.position, secondPosition, speed);
            second.transform.position = Vector3.MoveTowards(second.transform.position, firstPosition, speed);
            yield return null;
        }


        // Each object is turned into its list index and then into the _order slot holding that
        // index. With _order [2,0,1] and objects 0 and 2, the slots are 1 and 0, and the swap
        // gives [0,2,1].
        var firstIndex = _activeObjects.FindIndex(x => x == first);

        var secondIndex = _activeObjects.FindIndex(x => x == second);
        
        firstIndex = _order.FindIndex(x => x == firstIndex);
        
        secondIndex = _order.FindIndex(x => x == secondIndex);
        
        
        var temp = _order[secondIndex];
        
        _order[secondIndex] = _order[firstIndex];
        
        _order[firstIndex] = temp;

        _selectedObject = null;

        first.transform.GetChild(1).gameObject.SetActive(false);
        second.transform.GetChild(1).gameObject.SetActive(false);
        
        if (CheckWin())
        {
            _winAction.SetActive(true);
        }
        LockController.Instance.UnLock(this);
    }

    /// <summary>
    /// The same index i addresses _order, _activeObjects, _buttonComponents and both texture lists,
    /// so all of them need at least _order.Count entries. A new Sprite is created on every check,
    /// with its pivot at the centre and 1 pixel per unit.
    /// </summary>
    private bool CheckWin()
    {
        var win = true;

        if (_areSpritesChangingOnCorrectSwap) 
        {
            for(var i = 0; i < _order.Count; i++)
            {
                Image image = _activeObjects[i].transform.GetChild(0).GetComponent<Image>();

                Texture2D texture = _correctSprite[i];

                // On incorrect swap set to incorrect image and on correct set to correct one
                if (_order[i] != i)
                {
                    texture = _incorrectSprite[i];

                    image.sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f), 1);
                    win = false;
                }
                else
                {
                    image.sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f), 1);

                    // Turn off button for correct ones
                    _buttonComponents[i].enabled = false;
                }
            }
        }
        else
        {
            for (var i = 0; i < _order.Count; i++)
            {
                if (_order[i] != i)
                {
                    win = false;
                }
                else
                {
                    // Turn off button for correct ones
                    _buttonComponents[i].enabled = false;
                }
            }
        }

        return win;
    }

    /// <summary>
    /// Returns the first wrong slot i, together with the object that _order[i] points to, or null
    /// once solved. For example, [2,0,1] gives objects 0 and 2.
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

    /// <summary>
    /// Called from Start. The list keeps the same order as _activeObjects, so CheckWin can disable
    /// buttons by index.
    /// </summary>
    private void PopulateButtonsList()
    {
        foreach(var obj in _activeObjects)
        {
            _buttonComponents.Add(obj.GetComponent<Button>());
        }
    }
}
