/*
 * Runs the click-to-swap puzzle where child 2 of each object is the selection marker and child 1
 * holds the Image. After every swap, CheckWin gives each slot a sprite from its correct or
 * incorrect texture. A solved _order, where every entry equals its index, turns on _winAction.
 * Buttons are never disabled here, so correctly placed objects can still be swapped.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class InteractiveCreatures : InteractiveManager
{
    [SerializeField] private List<GameObject> _activeObjects;
    [SerializeField] private List<int> _order = new List<int>();

    [SerializeField] private List<Texture2D> _incorrectSprite;
    [SerializeField] private List<Texture2D> _correctSprite;
    [SerializeField] private AudioClip SelectSound;
    [SerializeField] private AudioClip SwapSound;

    private GameObject _selectedObject;

    public void OnClickObject(GameObject selected)
    {
        if (!_selectedObject)
        {
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(SelectSound, false, 1f, 1f);

            _selectedObject = selected;
            var _transform = _selectedObject.transform;
            _transform.GetChild(2).gameObject.SetActive(true);
            _transform.SetAsLastSibling();
        }
        else if (_selectedObject == selected)
        {
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(SelectSound, false, 1f, 1f);

            _selectedObject.transform.GetChild(2).gameObject.SetActive(false);
            _selectedObject = null;
        }
        else
        {
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(SwapSound, false, 1f, 1f);

            var transform = selected.transform;
            // The target's marker is shown during the move, and both markers are hidden only after
            // it ends.
            transform.GetChild(2).gameObject.SetActive(true);
            transform.SetAsLastSibling();
            StartCoroutine(SwapObjects(_selectedObject, selected));
        }
    }

    private IEnumerator SwapObjects(GameObject first, GameObject second)
    {
        LockController.Instance.Lock(this);
        var firstPosition = first.transform.position;
        var secondPosition = second.transform.position;
        
        // Both objects move 300 units per second over equal distances, so they reach each other's
        // start positions on the same frame.
        while (first.transform.position != secondPosition && second.transform.position != firstPosition)
        {
            float speed = 300 * Time.deltaTime;
            first.transform.position = Vector3.MoveTowards(first.transform.position, secondPosition, speed);
            second.transform.position = Vector3.MoveTowards(second.transform.position, firstPosition, speed);
            yield return null;
        }


        var firstIndex = _activeObjects.FindIndex(x => x == first);

        var secondIndex = _activeObjects.FindIndex(x => x == second);
        
        // With _order [2,0,1] and objects 0 and 2, the slots are 1 and 0, and the swap gives
        // [0,2,1].
        firstIndex = _order.FindIndex(x => x == firstIndex);
        
        secondIndex = _order.FindIndex(x => x == secondIndex);
        
        
        var temp = _order[secondIndex];
        
        _order[secondIndex] = _order[firstIndex];
        
        _order[firstIndex] = temp;

        _selectedObject = null;

        first.transform.GetChild(2).gameObject.SetActive(false);
        second.transform.GetChild(2).gameObject.SetActive(false);
        
        if (CheckWin())
        {
            _winAction.SetActive(true);
        }
        LockController.Instance.UnLock(this);
    }

    /// <summary>
    /// Every slot is given a new Sprite, with its pivot at the centre and 1 pixel per unit. Both
    /// texture lists and _activeObjects need at least _order.Count entries.
    /// </summary>
    private bool CheckWin()
    {
        var win = true;
        for(var i = 0; i < _order.Count; i++)
        {
            Image image = _activeObjects[i].transform.GetChild(1).GetComponent<Image>();

            Texture2D texture = _correctSprite[i];
            
            if (_order[i] != i)
            {
                texture = _incorrectSprite[i];

                image.sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f), 1);
                win = false;
            }
            else
            {
                image.sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f), 1);
            }
        }

        return win;
    }

    /// <summary>
    /// Returns the first wrong slot and the object its entry points to, or null when solved.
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
}
