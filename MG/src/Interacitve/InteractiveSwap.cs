/*
 * Lets the player swap two items: the first click selects an item, clicking it again deselects it,
 * and clicking a different item swaps the two. A swap updates _activeObjects and both items'
 * CurrentPosition at once, then runs the view's Swap coroutine, which is given Sort to reorder
 * siblings and a callback that clears _isCoroutineRunning. CheckWin shows _winAction once every
 * item's Check passes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Interacitve
{
    public class InteractiveSwap : InteractiveManager
    {
        [SerializeField]
        private InteractiveSwapView _swap = new InteractiveSwapView();
        [SerializeField]
        private List<InteractiveSwapItem> _activeObjects = default;

        InteractiveSwapItem _selectedObject = null;

        bool _isCoroutineRunning = false;


        public void OnClickObject(InteractiveSwapItem selected)
        {
            if (!_selectedObject)
            {
                _selectedObject = selected;

                _selectedObject.Select();
            }
            else if (_selectedObject == selected)
            {
                _selectedObject.Unselect();
                _selectedObject = null;
            }
            else
            {

                // While a swap animation runs, clicks on a different item are ignored and the
                // current selection is kept.
                if (!_isCoroutineRunning)
                {
                    _selectedObject.Select();

                    _isCoroutineRunning = true;

                    // Keeps the rule that _activeObjects[i].CurrentPosition equals i. For example,
                    // with A at 2 and B at 5: slot 2 gets B, A moves to 5, slot 5 gets A, and B
                    // moves to 2. tmp and tmpPos are taken before slot 2 is overwritten.
                    InteractiveSwapItem tmp = _activeObjects[_selectedObject.CurrentPosition];
                    var tmpPos = _selectedObject.CurrentPosition;

                    _activeObjects[_selectedObject.CurrentPosition] = _activeObjects[selected.CurrentPosition];
                    _selectedObject.CurrentPosition = selected.CurrentPosition;

                    _activeObjects[selected.CurrentPosition] = tmp;
                    selected.CurrentPosition = tmpPos;

                    StartCoroutine(_swap.Swap(_selectedObject, selected, Sort, () => _isCoroutineRunning = false));

                    _selectedObject.Unselect();
                    _selectedObject = null;

                    // Runs on the swapped data right away, before the animation finishes.
                    CheckWin();
                }
            }
        }

        void Sort()
        {
            // Walks positions from highest to lowest, sending each item to the last sibling, so
            // position 0 ends up last in the hierarchy and position Count-1 ends up first.
            for (int i = _activeObjects.Count - 1; i > -1; i--)
            {
                _activeObjects.Find(x => { return x.CurrentPosition == i; }).transform.SetAsLastSibling();
            }
        }

        void CheckWin()
        {
            foreach (InteractiveSwapItem o in _activeObjects)
            {
                if (!o.Check())
                    return;
            }

            _winAction.SetActive(true);
        }

        public override List<GameObject> GetHintObject()
        {
            foreach (InteractiveSwapItem o in _activeObjects)
            {
                if (!o.Check())
                {
                    var list = new List<GameObject>();

                    list.Add(o.gameObject);
                    // The hint pairs the first misplaced item with whatever item currently sits in
                    // the slot it belongs in. The method returns null when every item passes
                    // Check.
                    list.Add(_activeObjects[o.RightPosition].gameObject);

                    return list;
                }
            }

            return null;
        }
    }
}
