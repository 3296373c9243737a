/*
 * Runs a slot-swapping puzzle: each SwapObject has a target slot (RightPosition) and a current
 * slot (CurrentPosition), and clicking two different objects swaps their slots. Init records where
 * each slot is in the scene and subscribes Select to every object's click, so it must run before
 * any click, UpdateState or Skip. State.Map stores, for each slot, the RightPosition of the object
 * sitting there, and the puzzle is solved when every slot holds its own number. After every
 * change, Sort restacks the objects in slot order and OnStateUpdate publishes the Map.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MG.Base;
using UnityEngine;

namespace MG.BookShelf
{
    public class BookShelfController : AMgStageController<BookShelfController.State>
    {
        [SerializeField] private List<SwapObject> _objects;
        /// <summary>
        /// Initial Map contents. GetDefaultState copies the first _objects.Count entries, so it
        /// needs at least that many or Array.Copy throws.
        /// </summary>
        [SerializeField] private int[] _startObjectsIndexes;
        [SerializeField] private Transform _objectsParent;
        [SerializeField] private CanvasGroup _canvasGroup;
        /// <summary>
        /// Local position of each slot, indexed by slot number, taken once in Init from whichever
        /// object starts in that slot.
        /// </summary>
        private List<Vector3> _positions = new List<Vector3>();
        /// <summary>
        /// The first clicked object, which waits for a second click; null when nothing is selected.
        /// </summary>
        private SwapObject _selectedObject;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;

        public override event Action OnStageFailed = () => { };

        public override void Init()
        {
            // The body runs only once, because repeated calls would add duplicate positions and
            // subscribe Select to each click again.
            if (_positions.Count < 1)
            {
                var index = 0;
                for (int i = 0; i < _objects.Count; i++)
                {
                    // Every slot from 0 to Count-1 must be held by one object; if none holds slot
                    // i, FindIndex returns -1 and the indexer below throws.
                    index = _objects.FindIndex(x => x.CurrentPosition == i);
                    _positions.Add(_objects[index].transform.localPosition);
                    _objects[index].OnClick += Select;
                }

                _state = GetDefaultState() as State;
            }
        }

        public override IMgStageState GetDefaultState()
        {
            // Map[slot] holds the RightPosition of the object in that slot.
            var state = new State
            {
                Map = new int[_objects.Count]
            };
            Array.Copy(_startObjectsIndexes, state.Map, _objects.Count);
            return state;
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            _canvasGroup.DOFade(isVisible ? 1 : 0, 0.5f).OnComplete(() => onComplete?.Invoke());
        }

        public override bool CheckWin()
        {
            // The puzzle is won only when the Map is the identity, e.g. {0, 1, 2} for three slots.
            for (int i = 0; i < _state.Map.Length; i++)
            {
                if (_state.Map[i] != i)
                {
                    return false;
                }
            }

            return true;
        }

        public override IEnumerator Skip(bool isChained)
        {
            LockController.Instance.Lock(this);
            var number = 0;
            for (int i = 0; i < _state.Map.Length; i++)
            {
                _state.Map[i] = i;
            }

            number = 0;
            for (var i = 0; i < _state.Map.Length; i++)
            {
                // Map is now the identity, so the index of RightPosition is RightPosition itself
                // and each object goes straight to its target slot.
                number = Array.FindIndex(_state.Map, x => x == _objects[i].RightPosition);
                _objects[i].transform.localPosition = _positions[number];
                _objects[i].CurrentPosition = number;
            }

            Sort();
            OnStateUpdate?.Invoke(_state);
           
            // This is always true here, because the Map was just set to the identity.
            if (CheckWin())
            {
                OnStageCompleted?.Invoke();
            }

            LockController.Instance.UnLock(this);
            yield return null;
        }

        public override void UpdateState(State state)
        {
            _state = state;
            var number = 0;
            for (var i = 0; i < _state.Map.Length; i++)
            {
                // Each object goes to the slot whose Map entry equals its RightPosition. With Map
                // {2, 0, 1}, RightPosition 0 goes to slot 1, 1 to slot 2 and 2 to slot 0.
                number = Array.FindIndex(_state.Map, x => x == _objects[i].RightPosition);
                _objects[i].transform.localPosition = _positions[number];
                _objects[i].CurrentPosition = number;
            }

            Sort();
        }


        /// <summary>
        /// Reached through SwapObject.OnClick after the clicked object has locked input with itself
        /// as the key. Every branch ends by unlocking with that same object once its tween
        /// finishes.
        /// </summary>
        private void Select(SwapObject obj)
        {
            if (!_selectedObject)
            {
                _selectedObject = obj;
                obj.Add.SetActive(true);
                obj.transform.DOScale(1.1f, 0.3f).OnComplete(() => { LockController.Instance.UnLock(obj); });
            }
            else
            {
                if (_selectedObject == obj)
                {
                    obj.transform.DOScale(1f, 0.3f).OnComplete(() => { LockController.Instance.UnLock(obj); });
                    obj.Add.SetActive(false);
                    _selectedObject = null;
                }
                else
                {
                    // A different object was clicked, so both are scaled up, faded out, swapped in
                    // place and faded back in.
                    obj.Add.SetActive(true);
                    obj.transform.DOScale(1.1f, 0.3f).OnComplete(() =>
                    {
                        _selectedObject.Fade.DOFade(0, 0.3f);
                        obj.Fade.DOFade(0, 0.3f).OnComplete(() =>
                        {
                            // Swaps the two Map entries. The inner assignment copies the obj
                            // slot's old value into the selected slot, and its result times 0 adds
                            // nothing, so the obj slot receives the selected slot's old value.
                            _state.Map[obj.CurrentPosition] =
                                _state.Map[_selectedObject.CurrentPosition] +
                                (_state.Map[_selectedObject.CurrentPosition] =
                                    _state.Map[obj.CurrentPosition]) * 0;
                            (_objects[obj.CurrentPosition], _objects[_selectedObject.CurrentPosition]) =
                                (_objects[_selectedObject.CurrentPosition], _objects[obj.CurrentPosition]);
                            // The objects exchange slot numbers and scene positions, so each one
                            // takes over the other's slot.
                            var number = obj.CurrentPosition;
                            obj.CurrentPosition = _selectedObject.CurrentPosition;
                            _selectedObject.CurrentPosition = number;
                            var position = obj.transform.localPosition;
                            obj.transform.localPosition = _selectedObject.transform.localPosition;
                            _selectedObject.transform.localPosition = position;
                            // Scale is reset directly, because the 1.1 scale-up from the clicks is
                            // never tweened back.
                            obj.transform.localScale = new Vector3(1, 1, 1);
                            _selectedObject.transform.localScale = new Vector3(1, 1, 1);
                            obj.Fade.DOFade(1, 0.3f);
                            _selectedObject.Add.SetActive(false);
                            obj.Add.SetActive(false);
                            // Selection is cleared and input is unlocked only after the fade-in
                            // ends, so a new click waits for the animation to finish.
                            _selectedObject.Fade.DOFade(1, 0.3f).OnComplete(() =>
                            {
                                _selectedObject = null;
                                LockController.Instance.UnLock(obj);
                            });
                            Sort();
                            OnStateUpdate?.Invoke(_state);
                            if (CheckWin())
                            {
                                OnStageCompleted?.Invoke();
                            }
                        });
                    });
                }
            }
        }

        /// <summary>
        /// Walks the slots from the highest to 0 and sends each object to the end of its parent's
        /// children. With three slots the sibling order ends as 2, 1, 0, so slot 0 is last and
        /// renders over the others in Unity UI.
        /// </summary>
        private void Sort()
        {
            for (int i = _objects.Count - 1; i > -1; i--)
            {
                _objects.Find(x => x.CurrentPosition == i).transform.SetAsLastSibling();
            }
        }


        /// <summary>
        /// The persisted puzzle state, which holds only the slot Map.
        /// </summary>
        public class State : IMgStageState
        {
            public int[] Map;
        }
    }
}
